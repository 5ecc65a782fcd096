/*
 * Query-payment response envelope whose respData holds the QueryPayResult details.
 */
namespace Ride.net.payresult
{
    public class GetQueryPayResult : PayBaseResult
    {

        public QueryPayResult respData { get; set; }


    }
}
