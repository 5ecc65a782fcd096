/*
 * Refund details carried in GetRefundResult.respData; every field, amt included, is a plain string
 * with no parsing here.
 */
using System;

namespace Ride.net.payresult
{
    public class RefundResult
    {

        public String bizCode { get; set; }
        public String bizMsg { get; set; }
        public String mno { get; set; }
        public String deviceNo { get; set; }
        public String tranSts { get; set; }
        public String orderNo { get; set; }
        public String amt { get; set; }
        public String origOrderNo { get; set; }
        public String origRefundNo { get; set; }

    }
}
