/*
 * Models a reply that returns bonus and wallet values as strings.
 */
using Ride.net.Result;

namespace Ride.net.result
{
    public class UpdateBonusResult : BaseResult
    {
        public string bonus { get; set; }
        public string wallet { get; set; }
    }
}
