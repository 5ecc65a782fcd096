using System.Collections.Generic;
using Ride.module.member.model;

namespace Ride.module
{
    /// <summary>
    /// Member recharge order; amounts and time are carried as strings, and paydetail holds one
    /// entry per payment method used.
    /// </summary>
    public class MemberRechargeOrder
    {
        /// <summary>
        /// 会员信息
        /// </summary>
        public Member vip { get; set; }

        /// <summary>
        /// 订单流水号
        /// </summary>
        public string no { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public string recharge_price { get; set; }

        /// <summary>
        /// 实际充值金额
        /// </summary>
        public string real_price { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string create_time { get; set; }

        /// <summary>
        /// 支付详情
        /// </summary>
        public List<Pay> paydetail { get; set; }
    }

    /// <summary>
    /// One payment line of a recharge order; price is a string amount.
    /// </summary>
    public class Pay
    {
        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_method { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public string price { get; set; }
    }
}
