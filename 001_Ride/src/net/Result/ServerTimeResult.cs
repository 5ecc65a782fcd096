/*
 * Server time response with a numeric time value and a date string.
 */
namespace Ride.net.result
{
    public class GetServerTimeResult : Ride.net.Result.BaseResult
    {
        public ServerTime result { get; set; }
    }
    public class ServerTime
    {
        public long time { get; set; }
        public string date { get; set; }
    }
}
