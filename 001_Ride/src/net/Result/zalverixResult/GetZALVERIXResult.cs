/*
 * Models a ZalverixBaseResult reply whose data keeps biz_response as a raw string with its sign,
 * sign_type and timestamp, plus a separate QR-login id and content pair.
 */
namespace Ride.net.result.zalverixResult
{
    public class GetZALVERIXResult : ZalverixBaseResult
    {
        public ZALVERIXResult data { get; set; }
    }

    public class ZALVERIXResult
    {
        public string biz_response { get; set; }
        public string sign { get; set; }
        public string sign_type { get; set; }
        public string timestamp { get; set; }
    }

    public class LoginQRCode
    {
        public string qr_id { get; set; }

        public string qr_content { get; set; }
    }
}
