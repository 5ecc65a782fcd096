/*
 * A reply holding one PrintTagList template record under result.
 */
using Ride.net.Result;


namespace Ride.net.result
{
    public class GetPriceTageDetailResult : BaseResult
    {
        public PrintTagList result { get; set; }
    }
}
