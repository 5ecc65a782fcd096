/*
 * Refund response envelope whose respData holds the RefundResult details.
 */
namespace Ride.net.payresult
{
    public class GetRefundResult : PayBaseResult
    {

        public RefundResult respData { get; set; }


    }
}
