/*
 * Common response envelope for payment calls; IsSucceed is true only when code is exactly "0000",
 * and a null or empty code counts as failure.
 */
using System;

namespace Ride.net.payresult
{
    public class PayBaseResult
    {
        public String code { get; set; }
        public String msg { get; set; }
        public String sign { get; set; }
        public String signType { get; set; }
        public String deviceId { get; set; }
        public String reqId { get; set; }

        public virtual bool IsSucceed()
        {
            return !string.IsNullOrEmpty(code) && code.Equals("0000");
        }

    }
}
