/*
 * Two wrappers with the same shape, each carrying one boolean in result.
 */
namespace Ride.net.result
{
    public class GetStaffPowerResult : Ride.net.Result.BaseResult
    {
        public bool result { get; set; }
    }
    public class IsSucceedForModification : Ride.net.Result.BaseResult
    {
        public bool result { get; set; }
    }
}
