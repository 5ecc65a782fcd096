/*
 * Response wrapper for handover history entries, each with creation time, staff id and a
 * print_data string.
 */
using System.Collections.Generic;

namespace Ride.net.result
{
    public class HandoverHistoryListResult : Ride.net.Result.BaseResult
    {
        /// <summary>
        /// The key here is list, not result as in most other wrappers.
        /// </summary>
        public List<HandoverHistory> list { get; set; }
    }
    public class HandoverHistory
    {
        public string create_time { get; set; }
        public string staff_id { get; set; }
        public string print_data { get; set; }
    }
}
