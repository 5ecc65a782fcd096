/*
 * Holds one member's record of joining an activity, with the products it took part in.
 */
using System.Collections.Generic;

namespace Ride.module.member.model
{
    /// <summary>
    /// 会员参加活动的记录，finish_time 以 yyyy-MM-dd 开头
    /// </summary>
    public class JoinActivityData
    {
        public string activity_id { get; set; }
        public string finish_time { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<JoinActivityPro> prolist { get; set; } = new List<JoinActivityPro>();
    }
}
