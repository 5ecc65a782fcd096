namespace Ride.module.product.model
{
    /// <summary>
    /// Goods line of an online mall order. Quantities and prices are strings.
    /// </summary>
    public class OrderGoods
    {
        public string product_name { get; set; }
        public string num { get; set; }
        public string unit_name { get; set; }
        public string price { get; set; }
    }
}
