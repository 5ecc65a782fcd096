/*
 * Payment response envelope whose respData holds the PayResult details.
 */
namespace Ride.net.payresult
{
    public class GetPayResult : PayBaseResult
    {

        public PayResult respData { get; set; }


    }
}
