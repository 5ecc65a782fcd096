/*
 * Carries one dining order as a plain data record with no logic of its own. Every amount, time,
 * status and identifier is a string property, so any parsing or arithmetic happens wherever the
 * values are used. The nested lists hold its payment details, discount details and product rows,
 * and print_data is a list of string lists. Each property has a public getter and setter, so the
 * object can be filled field by field after construction.
 */
using System.Collections.Generic;

namespace Ride.module.order.model
{
    public class Dinner
    {
        public string bank_pay_price { set; get; }
        public string cash_pay_price { set; get; }
        public string clean_fraction_price { set; get; }
        public string coupon_price { set; get; }
        public string create_time { set; get; }
        public string day_serial_num { set; get; }
        public string debt_price { set; get; }
        public string discount { set; get; }
        public string discount_price { set; get; }
        public string no { set; get; }
        public string order_type { set; get; }
        public string original_price { set; get; }
        public string payed_price { set; get; }
        public string price { set; get; }
        public string remark { set; get; }
        public string shop_id { set; get; }
        public string shop_table_id { set; get; }
        public string status { set; get; }
        public string surplus_price { set; get; }
        public string table_id { set; get; }
        public string table_no { set; get; }
        public string type { set; get; }
        public string vip_info { set; get; }
        public string wallet_pay_price { set; get; }
        public List<PayDetail> pay_detail { set; get; }
        public List<DiscountDetail> discount_detail { set; get; }
        public List<WaitDealOrderPro> prolist { set; get; }
        public List<List<string>> print_data { set; get; }
    }
}
