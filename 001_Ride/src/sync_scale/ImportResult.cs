/*
 * Carries the outcome of one sync: success and failure counts, accumulated failure text, and
 * per-scale failure details, all starting at zero or empty.
 */
using System.Collections.Generic;
using Ride.util;

namespace Ride.sync_scale
{
    public class ImportResult
    {
        public ImportResult()
        {
            failCount = 0;
            failInfo = "";
            succCount = 0;
            failScales = new List<string>();
            fail_scale_map = new Map<string, string>();
        }

        public List<string> failScales { get; set; }

        public Map<string, string> fail_scale_map { get; set; }

        public int succCount { get; set; }

        public int failCount { get; set; }

        public string failInfo { get; set; }
    }
}
