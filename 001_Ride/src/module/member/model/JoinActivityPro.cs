/*
 * One product within an activity-join record, with its own finish time.
 */
namespace Ride.module.member.model
{
    /// <summary>
    /// 参加活动记录中的一个商品
    /// </summary>
    public class JoinActivityPro
    {
        public string proid { get; set; }
        public string finish_time { get; set; }
    }
}
