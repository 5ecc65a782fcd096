using System.Collections.Generic;

namespace Ride.module.product.model
{
    /// <summary>
    /// Top-level product category with its sub-categories, as cached under GET_CATELIST_V2.
    /// </summary>
    public class ProGeneralities
    {
        public string id { get; set; }
        public string code { get; set; }
        public string category_name { get; set; }
        public List<Cate> child { get; set; }
    }
}
