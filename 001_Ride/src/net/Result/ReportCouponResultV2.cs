/*
 * Models a coupon report reply whose result holds a list of coupons, each with name, number,
 * remark, URL and bottom text.
 */
using Ride.net.Result;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class ReportCouponResultV2 : BaseResult
    {
        public Result result { get; set; }

        public class Result
        {
            public List<Coup> couponList { get; set; }
        }

        public class Coup
        {
            public string remark { get; set; }

            public string name { get; set; }

            public string url { get; set; }

            public string bottom_text { get; set; }
            public string no { get; set; }
        }
    }
}
