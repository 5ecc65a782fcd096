/*
 * Holds when a promotion runs: start and end in seconds, daily time slots, a week or month-day
 * cycle, and excluded dates.
 */
using System.Collections.Generic;

namespace Ride.module.promotion.promotionactivity
{
    public class TimeLimit
    {
        public long start_time { get; set; }
        public long end_time { get; set; }
        public List<string> time_slot { get; set; }
        public string cycle_type { get; set; }
        public string cycle_detail { get; set; }
        public string expect_date { get; set; }
    }
}
