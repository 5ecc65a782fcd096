using System.Collections.Generic;

namespace Ride.module.order.model
{
    /// <summary>
    /// Delivery or third-party platform order as sent by the server. code is the pickup code; an
    /// empty address means the customer picks the order up. print_data holds rows of text lines.
    /// </summary>
    public class ThirdOrDelivery
    {
        public string no { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string tel { get; set; }
        public string address { get; set; }
        public string price { get; set; }
        public string package_price { get; set; }
        public string delivery_price { get; set; }
        public string create_time { get; set; }
        public string service_time { get; set; }
        public List<WaitDealOrderPro> product_list { get; set; }
        public List<List<string>> print_data { get; set; }
    }
}
