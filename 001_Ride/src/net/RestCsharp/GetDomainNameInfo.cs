/*
 * Describes a main request target and a pool of alternatives, each with protocol, domain, weight
 * and active flag, plus two interval settings.
 */
using System.Collections.Generic;

namespace Ride.net.RestCsharp
{
    public class GetDomainNameInfo
    {
        public HttpRequestInfo main { get; set; }
        public List<HttpRequestInfo> pool { get; set; }
        public int interval { get; set; }
        public int report_interval { get; set; }
    }

    public class HttpRequestInfo
    {
        public int id { get; set; }
        public string protocol { get; set; }
        public string domain { get; set; }

        /// <summary>
        /// This is "1" when the JSON omits the field.
        /// </summary>
        public string is_active { get; set; } = "1";

        public int weight { get; set; }
    }
}
