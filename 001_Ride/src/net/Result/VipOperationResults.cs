/*
 * Groups reply models for member account operations: upgrade number and outcome, account and
 * recharge history, pay info, SMS code, pending-order notices, water bills and write-offs. Every
 * reply class derives from BaseResult. Most expose their payload as result, but
 * VipRechargeRecordResult uses List, VipSmscodeResult uses code, WaitDealOrderNotifyResult has
 * three strings and WriteOffResult uses order. Apart from GetUpgradeVipReSult's bool, the payload
 * fields are all strings, so callers parse amounts and times themselves.
 */
using Ride.module.member.model;
using Ride.net.Result;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetUpgradeVipNo : BaseResult
    {
        /// <summary>
        /// The upgrade number comes back as a bare string.
        /// </summary>
        public string result { get; set; }
    }

    public class GetUpgradeVipReSult : BaseResult
    {
        /// <summary>
        /// A missing field leaves this false, like any unset bool.
        /// </summary>
        public bool result { get; set; }
    }

    public class VipAccountDetialResult : BaseResult
    {
        public VipAccountDetial result { get; set; }
    }

    public class VipAccountDetial
    {
        /// <summary>
        /// The account history entries sit under data.
        /// </summary>
        public List<AccountDetial> data { get; set; }

    }
    public class AccountDetial
    {
        public string id { get; set; }
        public string company_id { get; set; }
        public string vip_no { get; set; }
        public string no { get; set; }
        public string shop_id { get; set; }
        /// <summary>
        /// price, present_price, left_amount and left_present_amount are strings, so arithmetic on
        /// them needs parsing first.
        /// </summary>
        public string price { get; set; }
        public string present_price { get; set; }
        public string title { get; set; }
        public string left_amount { get; set; }
        public string left_present_amount { get; set; }
        public string nobiz_no { get; set; }
        public string create_time { get; set; }
        public string operate_user_id { get; set; }
        public string recharge_source { get; set; }
        public string pay_method { get; set; }
        public string vip_shop_id { get; set; }
        public string shop_name { get; set; }
        public string remark { get; set; }

    }

    public class VipPayInfoResult : BaseResult
    {
        public Result result { get; set; }
    }

    public class VipRechargeRecordResult : BaseResult
    {
        /// <summary>
        /// This payload property is named List rather than result.
        /// </summary>
        public List<RechargeResult> List { get; set; }
    }

    public class RechargeResult
    {
        public string no { get; set; }
        public string create_time { get; set; }
        public string price { get; set; }
        public string original_price { get; set; }
        public string pay_method { get; set; }
    }

    public class VipSmscodeResult : BaseResult
    {
        public string code { get; set; }
    }

    public class WaitDealOrderNotifyResult: BaseResult
    {
        /// <summary>
        /// The order count and both number lists arrive as strings.
        /// </summary>
        public string order_num { get; set; }
        public string order_delivery_nos { get; set; }
        public string order_dinner_nos { get; set; }
    }

    public class WaterBillsListResult : BaseResult
    {
        public List<Waterbills> result { get; set; }
    }

    public class Waterbills
    {
        public string id { get; set; }
        public string mch_id { get; set; }
        public string mch_type { get; set; }
        public string shop_name { get; set; }
        public string pay_method { get; set; }
        public string pay_no { get; set; }
        public string order_no { get; set; }
        public string price { get; set; }
        public string income_price { get; set; }
        public string pay_time { get; set; }
        public string shop_id { get; set; }
        public string create_time { get; set; }
        public string first_no { get; set; }
    }

    public class WriteOffResult : BaseResult
    {
        /// <summary>
        /// The write-off payload sits under order; num and surplus_num are strings.
        /// </summary>
        public WriteOff order { get; set; }
    }

    public class WriteOff
    {
        public string staff_name { get; set; }
        public string no { get; set; }
        public string create_time { get; set; }
        public string num { get; set; }
        public string surplus_num { get; set; }
    }
}
