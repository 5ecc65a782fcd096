namespace Ride.module.product.model
{
    /// <summary>
    /// Weighed product sent to barcode scales. Prices and times are strings as the back office
    /// sends them; the promotion price applies between promotion_start_time and
    /// promotion_end_time ("yyyy-MM-dd HH:mm:ss").
    /// </summary>
    public class SyncProduct
    {
        public string bar_code { get; set; }
        public string name { get; set; }
        public string plu { get; set; }
        public string price { get; set; }
        public string unit_name { get; set; }
        public string qgp { get; set; }
        public string promotion_price { get; set; }
        public string promotion_start_time { get; set; }
        public string promotion_end_time { get; set; }
    }
}
