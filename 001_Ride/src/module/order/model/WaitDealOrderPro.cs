namespace Ride.module.order.model
{
    /// <summary>
    /// Goods line of a dining, delivery or third-party order waiting to be handled. All values are
    /// strings as the server sends them.
    /// </summary>
    public class WaitDealOrderPro
    {
        public string name { get; set; }
        public string product_name { get; set; }
        public string num { get; set; }
        public string unit_name { get; set; }
        public string price { get; set; }
        public string product_price { get; set; }
    }
}
