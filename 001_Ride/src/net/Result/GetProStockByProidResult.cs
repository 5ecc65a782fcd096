/*
 * A reply whose result is one string, given to callers unparsed.
 */
namespace Ride.net.result
{
    public class GetProStockByProidResult : Ride.net.Result.BaseResult
    {
        public string  result { get; set; }
    }
}
