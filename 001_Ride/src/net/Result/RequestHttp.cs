/*
 * Describes a named request by URL, a prop string and string parameters.
 */
using Ride.util;

namespace Ride.net.result
{
    public class RequestHttp
    {
        public string name { get; set; }
        public string url { get; set; }
        public string prop { get; set; }
        public Map<string, string> parameter { get; set; }
    }
}
