namespace Ride.module.product.model
{
    /// <summary>
    /// Product a member has deposited. num is the deposited quantity, get_count the quantity the
    /// cashier is collecting now.
    /// </summary>
    public class CheckPro
    {
        public string proid { get; set; }
        public string sku_no { get; set; }
        public string name { get; set; }
        public string bar_code { get; set; }
        public string unit { get; set; }
        public string num { get; set; }
        public float get_count { get; set; }
        public bool IsSelected { get; set; }
    }
}
