/*
 * Coupon lookup response for group-buy vouchers. result holds the coupon id, the partner type, a
 * verify token, the matching coupons and the products they cover. Each coupon also exposes a
 * display string built from its own fields.
 */
using Ride.util;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class QueryMTAndDYCouponResult : Ride.net.Result.BaseResult
    {
        public MtAndDyVoucher result { get; set; }
    }

    public class MtAndDyVoucher
    {
        public string coupon_id { get; set; }
        /// <summary>
        /// 合作方来源(mt：美团；dy：抖音)
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 验券请求唯一标识
        /// </summary>
        public string verify_token { get; set; }

        public List<MtAndDy> coupon_list { get; set; }
        /// <summary>
        /// Each entry gives product id, sku number and quantity as strings.
        /// </summary>
        public List<MTAndDyPro> prolist { get; set; }
    }

    public class MtAndDy
    {
        /// <summary>
        /// 团购Code
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 美团团购券标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 最大使用张数
        /// </summary>
        public string max_num { get; set; }
        /// <summary>
        /// 美团结算价
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// Shown in info as the coupon label.
        /// </summary>
        public string income { get; set; }
        /// <summary>
        /// 抵扣价
        /// </summary>
        public float deduction_price { get; set; }

        public bool isCheck { get; set; }

        /// <summary>
        /// Rebuilt on every read, so changes to income or deduction_price show at once. For
        /// example, income "30" gives text starting "团购券：30 面值：", followed by deduction_price as
        /// formatted by DecimalUtils.Format.
        /// </summary>
        public string info => ("团购券：" + income + " 面值：" + DecimalUtils.Format(deduction_price));
    }

    public class MTAndDyPro
    {
        public string proid { get; set; }
        public string sku_no { get; set; }
        public string num { get; set; }
    }
}
