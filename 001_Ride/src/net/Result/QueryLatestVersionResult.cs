/*
 * Carries a latest-version reply that may hold its version record under either soft or result.
 * Both use the nested Result type.
 */
using Ride.net.Result;
using Ride.util;

namespace Ride.net.result
{
    public class QueryLatestVersionResult : BaseResult
    {
        public Result soft { get; set; }
        public Result result { get; set; }
        public class Result
        {
            /// <summary>
            /// status is "0" when the reply leaves it out.
            /// </summary>
            public string status { get; set; } = "0";
            public string id { get; set; }
            public string soft_name { get; set; }
            public string admin_attachmen_id { get; set; }
            public string soft_url { get; set; }
            public string version_name { get; set; }
            /// <summary>
            /// version_num and version_code are strings, so comparing versions needs parsing first.
            /// </summary>
            public string version_num { get; set; }
            public string description { get; set; }
            public string update_time { get; set; }
            public string version_code { get; set; }
            public string version_md5 { get; set; }
            public string create_time { get; set; }
        }
    }
}
