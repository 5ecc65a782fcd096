/*
 * Holds member payment details for an order: app id, member number and raw payment JSON.
 */
namespace Ride.module.order.model
{
    public class OrderVipInfo
    {
        public string pay_info_json { get; set; }
        public string appid { get; set; }
        public string vip_no { get; set; }
        public int id { get; set; }
    }
}
