/*
 * Holds one payment channel record for a shop as seven string properties: ids, mch_type and
 * mch_id, create and update times and an alias.
 */
namespace Ride.module.order.model
{
    /// <summary>
    /// 自定义支付渠道
    /// </summary>
    public class DiyPayChannel
    {
        public string id { set; get; }
        public string shop_id { set; get; }
        public string mch_type { set; get; }
        public string mch_id { set; get; }
        public string create_time { set; get; }
        public string update_time { set; get; }
        public string alias { set; get; }
    }
}
