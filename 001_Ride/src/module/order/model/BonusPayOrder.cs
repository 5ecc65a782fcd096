/*
 * Holds the fields of one bonus payment order as plain string properties, with no logic.
 */
namespace Ride.module.order.model
{
    public class BonusPayOrder
    {
        public string no { set; get; }
        public string left_amount { set; get; }
        public string price { set; get; }
        public string bonus { set; get; }
        public string vip_no { set; get; }
        public string biz_no { set; get; }
    }
}
