/*
 * Server response that holds the latest product version id and its update time under result.
 */
using Ride.net.Result;

namespace Ride.module.runnable.task.result
{
    public class LatestProVerResult : BaseResult
    {
        public Result result { get; set; }
    }

    public class Result
    {
        public string latest_version_id { get; set; }
        public string update_time { get; set; }
    }
}
