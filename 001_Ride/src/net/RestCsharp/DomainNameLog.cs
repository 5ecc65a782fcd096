/*
 * Holds one domain-name log record. GetHttpDomainNameRequester.Post uploads lists of these as the
 * "pool" field.
 */
namespace Ride.net.RestCsharp
{
    public class DomainNameLog
    {
        public int id { get; set; }
        public string type { get; set; }
        public string desc { get; set; }
        public string domain { get; set; }
        public string request_url { get; set; }
        public string pool { get; set; }
        public string create_time { get; set; }
    }
}
