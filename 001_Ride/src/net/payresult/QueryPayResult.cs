/*
 * Payment query details carried in GetQueryPayResult.respData; every field is a string, including
 * the amount, fee amount and fee rate and both time fields, so any arithmetic or date handling
 * needs parsing by the caller.
 */
using System;

namespace Ride.net.payresult
{
    public class QueryPayResult
    {



        public String bizCode { get; set; }
        public String bizMsg { get; set; }
        public String mno { get; set; }
        public String deviceNo { get; set; }
        public String orderNo { get; set; }
        public String refundNo { get; set; }
        public String transactionId { get; set; }
        public String amt { get; set; }
        public String payType { get; set; }
        public String payWay { get; set; }
        public String orderType { get; set; }
        public String scene { get; set; }
        public String tranSts { get; set; }
        public String payTimeStr { get; set; }
        public String createTimeStr { get; set; }
        public String recFeeAmt { get; set; }
        public String recFeeRate { get; set; }



    }
}
