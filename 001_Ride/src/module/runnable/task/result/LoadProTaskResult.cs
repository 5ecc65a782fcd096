/*
 * Holds the version id and update time reached by a product load, plus the is_incr_loaded flag;
 * the single constructor sets all three, and all three stay settable.
 */
namespace Ride.module.runnable.task.result
{
    public class LoadProTaskResult
    {
        public LoadProTaskResult(string latestProVerId, string latestUpdateTime, bool isIncrLoaded)
        {
            latest_pro_ver_id = latestProVerId;
            latest_update_time = latestUpdateTime;
            is_incr_loaded = isIncrLoaded;
        }

        public string latest_pro_ver_id { get; set; }
        public string latest_update_time { get; set; }

        public bool is_incr_loaded { get; set; }
    }
}
