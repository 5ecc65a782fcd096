/*
 * Payment details carried in GetPayResult.respData; every field is a string, the amounts included,
 * so callers must parse anything they need as a number.
 */
using System;

namespace Ride.net.payresult
{
    public class PayResult
    {

        public String bizCode { get; set; }
        public String bizMsg { get; set; }
        public String mno { get; set; }
        public String deviceNo { get; set; }
        public String orderNo { get; set; }
        public String refundNo { get; set; }
        public String tranSts { get; set; }
        public String totalOffstAmt { get; set; }
        public String settleAmt { get; set; }
        public String transactionId { get; set; }
        public String scene { get; set; }
        public String payType { get; set; }

    }
}
