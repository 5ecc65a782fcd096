/*
 * Holds a finished order's summary, with amounts and counts kept as strings, and its print data
 * kept both as a list of string-array rows and as one string.
 */
namespace Ride.module.order.model
{
    public class LastOrderModel
    {
        public string  no{ get; set; }
        public string  finish_time { get; set; }
        public string  total_price { get; set; }
        public string discount_price { get; set; }
        public string change_price { get; set; }
        public string  pro_count { get; set; }
        public string print_data_str { get; set; }
        public System.Collections.Generic.List<string[]> print_data { get; set; }

        /// <summary>
        /// Arguments pass change_price before discount_price, unlike the property order, so
        /// positional callers must match this order; no is not set here and stays null until
        /// assigned.
        /// </summary>
        public LastOrderModel(string finish_time, string total_price, string change_price, string discount_price, string pro_count, System.Collections.Generic.List<string[]> print_data, string printDataStr)
        {
            this.finish_time = finish_time;
            this.total_price = total_price;
            this.change_price = change_price;
            this.discount_price = discount_price;
            this.pro_count = pro_count;
            this.print_data = print_data;
            this.print_data_str = printDataStr;
        }
    }
}
