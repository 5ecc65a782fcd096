/*
 * Pay monitoring settings for one shop, with the monitoring switch, warning ratio and order count
 * all kept as strings inside result.
 */
namespace Ride.net.result
{
    public class IsOpenPayMonitorResult : Ride.net.Result.BaseResult
    {
        public PayMonitor result { get; set; }
    }
    public class PayMonitor
    {
        public string shop_id { get; set; }
        public string is_monitoring { get; set; }
        public string warning_ratio { get; set; }
        public string order_num { get; set; }
    }
}
