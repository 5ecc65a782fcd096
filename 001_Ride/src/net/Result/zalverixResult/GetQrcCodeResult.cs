/*
 * Models a TqBaseResult reply whose data holds the QR-code URL.
 */
namespace Ride.net.result.zalverixResult
{
    public class GetQrcCodeResult : TqBaseResult
    {
        public QrcCodeResult data { get; set; }
    }

    public class QrcCodeResult
    {
        public string qrcodeUrl { get; set; }
    }
}
