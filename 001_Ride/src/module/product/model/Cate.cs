namespace Ride.module.product.model
{
    /// <summary>
    /// Product category (second level). The ids "-9999" and "-9998" are the local AI and preset
    /// lists.
    /// </summary>
    public class Cate
    {
        public string id { get; set; }
        public string code { get; set; }
        public string category_name { get; set; }
    }
}
