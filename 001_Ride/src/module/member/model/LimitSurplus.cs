/*
 * Plain data keyed by activity_id and bar_code; left_num is a float count.
 */
namespace Ride.module.member.model
{
    /// <summary>
    /// 会员在限量（按天）活动中某商品的剩余可购数量
    /// </summary>
    public class LimitSurplus
    {
        public string activity_id { get; set; }
        public string bar_code { get; set; }
        public float left_num { get; set; }
    }
}
