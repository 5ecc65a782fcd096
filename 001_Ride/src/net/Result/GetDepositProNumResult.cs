/*
 * A reply whose result is one string, left unparsed.
 */
using Ride.net.Result;


namespace Ride.net.result
{
    public class GetDepositProNumResult : BaseResult
    {
        public string result { get; set; }
    }
}
