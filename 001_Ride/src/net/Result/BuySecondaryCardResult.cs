/*
 * A reply holding one order_detail record, BuySecondaryCardInfo, beside BaseResult's errcode and
 * errmsg. Every field of that record is a string, including counts such as num and surplus_num,
 * the price and the dates, so callers must parse them before doing arithmetic.
 */
using Ride.net.Result;

namespace Ride.net.result
{
    public class BuySecondaryCardResult : BaseResult
    {
        public BuySecondaryCardInfo order_detail { get; set; }

    }

    public class BuySecondaryCardInfo
    {
        public string company_id { get; set; }
        public string count_card_id { get; set; }
        public string count_card_name { get; set; }
        public string create_time { get; set; }
        public string deadline_date { get; set; }
        public string id { get; set; }
        public string no { get; set; }
        public string num { get; set; }
        public string pay_method { get; set; }
        public string price { get; set; }
        public string sale_staff_id { get; set; }
        public string shop_id { get; set; }
        public string staff_id { get; set; }
        public string surplus_num { get; set; }
        public string vip_no { get; set; }
    }
}
