using System.Collections.Generic;

namespace Ride.module.product.model
{
    /// <summary>
    /// Group of gift products a member right offers.
    /// </summary>
    public class RightsProductGroup
    {
        public string id { get; set; }
        public string name { get; set; }
        public List<Product> proList { get; set; } = new List<Product>();
    }
}
