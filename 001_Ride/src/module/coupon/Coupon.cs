using Ride.module.order.model;
using Ride.util;
using System;

namespace Ride.module.coupon
{
    /// <summary>
    /// 优惠券
    /// </summary>
    public class Coupon
    {
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public String name { get; set; }

        /// <summary>
        /// 优惠券类型
        /// </summary>
        public String type { get; set; }

        /// <summary>
        /// 优惠券面值
        /// </summary>
        public float price { get; set; }

        /// <summary>
        /// 条形码，用于扫码核销
        /// </summary>
        public String bar_code { get; set; }

        /// <summary>
        /// 备注信息
        /// </summary>
        public String remark { get; set; }

        /// <summary>
        /// 核销卡券二维码完整URL
        /// </summary>
        public String qr_code_url { get; set; }

        /// <summary>
        /// 底部提示文字
        /// </summary>
        public String bottom_text { get; set; }

        /// <summary>
        /// 卡券主码
        /// </summary>
        public String id { get; set; }
    }

    /// <summary>
    /// 优惠券规则
    /// </summary>
    public class CouponClass
    {
        /// <summary>
        /// 卡券批次编码
        /// </summary>
        public String code { get; set; }

        /// <summary>
        /// 领取数量(必填)
        /// </summary>
        public String num { get; set; }
       

        /// <summary>
        /// 原价金额(注意格式，可以为0或空)
        /// </summary>
        public String original_price { get; set; }
       
    }

    /// <summary>
    /// 优惠劵
    /// </summary>
    public class Voucher
    {
        /// <summary>
        /// Defaults: overlay reads "不叠加" and isAbleUsed reads "可用" until they are set.
        /// </summary>
        public Voucher(){}

        public String overlay { get; set; }=  "不叠加";

        /// <summary>
        /// 优惠券规则id
        /// </summary>
        public String id { get; set; }

        /// <summary>
        /// 劵编码
        /// </summary>
        public String no { get; set; }

        /// <summary>
        /// 优惠券类型
        /// </summary>
        public String type { get; set; }

        /// <summary>
        /// 优惠劵名称
        /// </summary>
        public String name { get; set; }

        /// <summary>
        /// 优惠劵金额
        /// </summary>
        public String price { get; set; }

        /// <summary>
        /// 优惠劵限制金额
        /// </summary>
        public String limit { get; set; }

        /// <summary>
        /// 优惠劵状态
        /// </summary>
        public String status { get; set; }

        /// <summary>
        /// 优惠券叠加数量
        /// </summary>
        public int stack_num { get; set; }

        /// <summary>
        /// 优惠券不可用分类
        /// </summary>
        public String except_cate_id { get; set; }

        /// <summary>
        /// 是否允许与其他优惠搭配使用
        /// </summary>
        public String allow_other_discount { get; set; }

        /// <summary>
        /// 是否会员专属
        /// </summary>
        public String special_participation { get; set; }

        /// <summary>
        /// 指定套餐 空则全局生效
        /// </summary>
        public String package_proid { get; set; }

        /// <summary>
        /// 生效日期，英文逗号拼接的数字
        /// </summary>
        public String week_days { get; set; }

        /// <summary>
        /// 是否可以使用
        /// </summary>
        public String isAbleUsed { get; set; } = "可用";

        /// <summary>
        /// 适用品类 0为全场通用 [已选可用品类ID]
        /// </summary>
        public String range_type { get; set; }

        /// <summary>
        /// 适用范围
        /// </summary>
        public String range_list { get; set; }

        /// <summary>
        /// 排除分类
        /// </summary>
        public String range_except_categorys { get; set; }

        /// <summary>
        /// 排除分类类型
        /// </summary>
        public String range_except_type { get; set; }

        /// <summary>
        /// 排除供应商
        /// </summary>
        public String range_except_suppliers { get; set; }

        /// <summary>
        /// 排除商品
        /// </summary>
        public String range_except_pros { get; set; }

        /// <summary>
        /// Hint text built from limit and price; it throws if type is null.
        /// </summary>
        public String UICouponLimit
        {
            get => GetHintIfo();
        }

        private String GetHintIfo()
        {
            // For a discount coupon the price is divided by 10. For example, price "85" becomes
            // 8.5, giving "满100打8.5折" when limit is 100.
            if (type.Equals("折扣券"))
            {
                return "满" + limit + "打" + (DecimalUtils.Trim(price, 2) / 10f).ToString() + "折";
            }
            return "满"+limit+"减"+price;
        }
    }

    
}
