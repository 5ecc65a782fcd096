/*
 * A reply with server_info and status strings, plus a MicroPayResult payload under data rather
 * than result.
 */
using Ride.net.Result;


namespace Ride.net.result
{
    public class GetCanclePayResult : BaseResult
    {
        public string server_info { get; set; }
        public string status { get; set; }
        public MicroPayResult data { get; set; }
    }
}
