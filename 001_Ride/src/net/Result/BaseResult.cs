/*
 * Typed reply shapes for the server calls, most built on BaseResult. BaseResult carries errcode,
 * errmsg and name, and turns errcode into the two decisions callers make: IsSucceed when it is
 * exactly "0", and NeedQuery when it is "NEED_QUERY". Subclasses add the payload, either under a
 * result property or as top-level fields such as report_no or pay_no. Several subclasses declare a
 * nested class named Result, which inside that subclass hides the shared top-level Result;
 * GetAdListResult, ProListResult and VerifyCouponResult use the shared one.
 * ShoppingCardRechargeResult replaces both decisions with checks on its payload.
 */
using System;
using System.Collections.Generic;

using Ride.module.coupon;
using Ride.module.shop.model;


namespace Ride.net.Result
{
    public class GetAdListResult : BaseResult
    {
        public Result result { get; set; }
    }

    /// <summary>
    /// One class holds fields for different replies: ad pictures and videos, a paged product list
    /// with the latest version id, and coupon code, price and use_limit. Members a reply does not
    /// set keep their language defaults, null for lists and strings and 0 for ints.
    /// </summary>
    public class Result
    {
        public List<string> pic { get; set; }	//  Y	array	当前展示的广告图片
        public List<string> poster { get; set; }	//  Y	array	当前展示的广告海报
        public List<string> half_screen_pic { get; set; }	//  Y	array	非商品页的半屏图片
        public List<string> movie { get; set; }   //返回商品视频地址列表.
        public int total { get; set; }	//  Y	int	商品列表的总条数
        public int per_page { get; set; }	//  Y	int	商品列表每页显示的条数
        public int current_page { get; set; }	//  Y	int	商品列表的当前页
        public int last_page { get; set; }	//  Y	int	商品列表最后一页
        public string latest_version_id { get; set; } //  Y	int	当前最新的收银数据版本号
        public List<string> undiscount_pro { get; set; }   //返回不参与折扣的商品
        public List<module.product.model.Product> data { get; set; } //  Y	array	商品列表
        /// <summary>
        /// This is separate from the reply's own errcode; IsSucceed reads only errcode and never
        /// this field.
        /// </summary>
        public string code { get; set; }  //查询抵扣券返回 0 成功 -1失败
        public string price { get; set; } //抵扣券金额
        public string use_limit { get; set; } //抵扣券使用次数

    }

    public class GetCateListResult : BaseResult
    {
        public List<module.product.model.ProGeneralities> result { get; set; }
    }

    public class GetConfigResult : BaseResult
    {
        public module.shop.model.ShopSetConfig result { get; set; }
    }

    public class GetShopConfigListResult : BaseResult
    {
        public Result result { get; set; }

        /// <summary>
        /// This nested Result hides the shared top-level Result inside this class, so result here
        /// offers only current.
        /// </summary>
        public class Result
        {
            public module.shop.model.ShopConfigList current { get; set; }
        }
    }

    public class GetShopInfoResult : BaseResult
    {
        /// <summary>
        /// The payload sits at the top level as shop and shop_conf, not under result.
        /// </summary>
        public Shop shop { get; set; }
        public ShopConf shop_conf { get; set; }
    }

    public class HandoverReportResult :BaseResult
    {
        public string report_no { get; set; }
        public string begin_time { get; set; }
        public string end_time { get; set; }
        public string staff { get; set; }
        public TotalStat stat { get; set; }
        public List<Stat> stat_list { get; set; }
        public List<List<string>> print_data { get; set; } //用于打印
    }

    public class Stat 
    {
        public string name { get; set; }
        public string price { get; set; }
    }
    public class TotalStat 
    {
        public string  original_price { get; set; }
        public string discount { get; set; }
        public string order_count { get; set; }
    }


    public class MemberRechargeResult : BaseResult
    {
        public string shop_name { get; set; }
        public module.MemberRechargeOrder order_detail { get; set; }
    }



    //tp5 的支付结果
    public class MicroPayTp5Result : BaseResult
    {
        public Result result { get; set; }

        //是否需要查询
        public bool needQuery() 
        {
            // True only when a result is present and pay_status equals the text "支付中". This
            // lowercase method does not override BaseResult.NeedQuery, so code calling NeedQuery
            // still gets the errcode "NEED_QUERY" rule.
            return this.result != null && this.result.pay_status.Equals("支付中");
        }

        public class Result
        {
            public string no { get; set; }
            public string price { get; set; }
            public string fee { get; set; }
            public string pay_channel_id { get; set; }
            public string pay_method { get; set; }
            public string pay_status { get; set; }
            public string pay_time { get; set; }
            public string auth_code { get; set; }
            public string remark { get; set; }
        }
    }

    //通过优惠券编号查询优惠券列表的结果
    public class QueryCouponListResult : BaseResult
    {
        public List<Voucher> result { get; set; }
    }

    public class ProListResult : BaseResult
    {
        public Result result { get; set; }
    }

    public class PromotionListResult : BaseResult
    {
        public Result result { get; set; }

        public class Result
        {
            public List<object> template_list;
            public List<module.promotion.promotionactivity.PromotionActivity> activity { get; set; }
        }
    }

    public class PromotionPlanListResult : BaseResult
    {
        /// <summary>
        /// The list and total sit at the top level rather than under result.
        /// </summary>
        public List<module.promotion.promotionplan.PromotionPlan> list { get; set; }
        public int total { get; set; }
    }

    public class QueryCouponResult : BaseResult
    {
        public Voucher result { get; set; }
    }

    public class QueryMemberCouponResult : BaseResult
    {
        public List<Voucher> result { get; set; }
    }

    public class QueryMemberResult : BaseResult
    {
        public module.member.model.Member result { get; set; }
    }

    public class QueryShoppingCardByIdResult : BaseResult {
        public module.shoppingcard.ShoppingCard result { get; set; }

        public bool notFound() {
            // True when the call succeeded with errcode "0" but no card came back, which tells an
            // unknown card apart from a failed call; any other errcode gives false.
            return this.errcode != null && this.errcode.Equals("0") && this.result == null;
        }
    }



    public class QueryVerIdResult : BaseResult
    {
        public string latest_version_id { get; set; }
        public string pro_update_time { get; set; }
        public string promotion_version_id { get; set; }

        public List<PatchPro> prolist { get; set; }  //这个全量下载json接口独有的。

    }

    public class PatchPro
    {
        public string proid { get; set; }
        public string bar_code { get; set; }
        public string cate_id { get; set; }
    }

    public class ShoppingCardPayResult : BaseResult
    {
        public Result result { get; set; }

        public class Result
        {
            public string no { get; set; }
            public List<module.shoppingcard.ShoppingCard> info { get; set; }
        }
    }

    public class ShoppingCardRechargeResult : BaseResult
    {
        public Result result { get; set; }

        /// <summary>
        /// Replaces the errcode rule: a query is needed whenever the reply carries a non-empty
        /// cz_query_no, whatever errcode says.
        /// </summary>
        public override bool NeedQuery()
        {
            return this.result != null && !string.IsNullOrEmpty(this.result.cz_query_no);
        }

        public override bool IsSucceed() {
            // Success needs errcode "0" and a cz_info order. Errcode "0" without cz_info counts as
            // failure, so for one reply NeedQuery and IsSucceed can both be true, or both false.
            return base.IsSucceed() && this.result != null && this.result.cz_info != null;
        }

        public class Result
        {
            public module.shoppingcard.ShoppingCardRechargeOrder cz_info { get; set; }
            public string cz_query_no { get; set; }
        }
    }

    public class VerifyCouponResult : BaseResult
    {
        public Result result { get; set; }
    }

    public class VerifyVipCouponResult : BaseResult
    {
        public string result { get; set; }
    }

    public class VipDetailResult : BaseResult
    {
        public module.member.model.Member vip { get; set; }
        public string update_bonus { get; set; }
    }

    public class VipDetailResult2 : BaseResult
    {
        /// <summary>
        /// The same member shape as VipDetailResult, but under result instead of vip.
        /// </summary>
        public Ride.module.member.model.Member result { get; set; }
    }

    public class VipPayResult : BaseResult
    {
        public string pay_no { get; set; }
    }



    public class BaseResult
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string name { get; set; }

        //获取错误信息
        public virtual string getErrMsg()
        {
            // Never returns null: a missing errmsg becomes an empty string, whereas getCode passes
            // null through.
            return errmsg ?? "";
        }

        //获取错误码
        public virtual string getCode()
        {
            return errcode;
        }

        //是否需要更多查询
        public virtual bool NeedQuery()
        {
            // An exact, case-sensitive match on "NEED_QUERY"; a null or empty errcode gives false.
            return !string.IsNullOrEmpty(errcode) && errcode.Equals("NEED_QUERY");
        }

        //业务成功
        public virtual bool IsSucceed()
        {
            // Goes through the virtual getCode, so overriding getCode also changes success. Only
            // the exact code "0" counts, and null or empty fails.
            return !string.IsNullOrEmpty(getCode()) && getCode().Equals("0");
        }
    }

    public class LoginResult : BaseResult
    {
        public string jwt_token { get; set; }
        public string sessionid { get; set; }
        public string latest_version_id { get; set; }
        public module.shop.model.Staff staff { get; set; }     //收银员信息
        public List<Shop> shoplist { get; set; }    //门店信息
        public List<Ride.module.shop.model.Staff> staff_list { get; set; }
        public List<Ride.module.shop.model.Auth> process_auth_list { get; set; }
        public List<Ride.module.shop.model.StaffAuth> staff_permission_config { get; set; }

        public string ali_mch_id { get; set; }

        public string shop_smid { get; set; }

        public string shoplogo_url { get; set; }

        public string open_online_mall { get; set; }

        public string auth_app_id { get; set; }

        public string print_ticket_product_append { get; set; } = "bar_code"; // 参数禁止为 空

        /// <summary>
        /// Unlike the other members this is a public field, not a property, and it starts as "否".
        /// </summary>
        public string handover_not_print = "否"; //是否打印交班条

    }
}
