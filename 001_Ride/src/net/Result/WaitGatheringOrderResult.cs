/*
 * Payments awaiting confirmation, with display helpers computed from wait_time and status.
 */
using Ride.util;
using System;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetWaitGatheringOrderResult : Ride.net.Result.BaseResult
    {
        public List<WaitGatheringOrder> data { get; set; }
    }
    public class WaitGatheringOrder
    {
        public string confirm_id { get; set; }
        public string pay_time { get; set; }
        public string pay_method { get; set; }
        /// <summary>
        /// Starts as "待确认" until the JSON supplies a status.
        /// </summary>
        public string status { get; set; } = "待确认";
        public string wait_time { get; set; }

        public string confirm_time { get; set; }

        public string order_no { get; set; }
        public string price { get; set; }
        public string remark { get; set; }


        /// <summary>
        /// wait_time above 7200 shows "超过2小时"; exactly 7200 or less shows "2小时内".
        /// </summary>
        public string UIWaitTime => DecimalUtils.Trim(wait_time) > 7200 ? "超过2小时" : "2小时内";
        /// <summary>
        /// True only for the exact status "已确认"; the default "待确认" gives false.
        /// </summary>
        public bool IsPayComplete => StringExtensions.NotEmpty(status) && status.Equals("已确认");


    }
}
