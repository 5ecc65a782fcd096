/*
 * Response wrapper whose result is a single string, not an object.
 */
using System;

namespace Ride.net.result
{
    public class GetVerifyThirdCouponResult : Ride.net.Result.BaseResult
    {
        public String result { get; set; }
    }
}
