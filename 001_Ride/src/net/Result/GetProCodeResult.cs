/*
 * A reply whose result is a single string, with no parsing here.
 */
using Ride.net.Result;


namespace Ride.net.result
{
    public class GetProCodeResult : BaseResult
    {
        public string result { get; set; }
    }
}
