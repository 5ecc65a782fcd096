/*
 * Response wrapper carrying a single string in data.
 */
using Ride.module.product.model;

namespace Ride.net.result
{
    public class NewStringBaseResult : Ride.net.Result.BaseResult
    {
        public string data { get; set; }
    }
}
