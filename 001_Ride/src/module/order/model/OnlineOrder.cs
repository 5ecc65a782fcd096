using Ride.module.member.model;
using Ride.module.product.model;
using System.Collections.Generic;

namespace Ride.module.order.model
{
    /// <summary>
    /// 订单类，跟前端格式需保持一致，以下属性不能更改
    /// </summary>
    public class OnlineOrder
    {
        /// <summary>
        /// 门店名字
        /// </summary>
        public string shop_name { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string no { get; set; }
        /// <summary>
        /// 订单应付金额
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 找零金额
        /// </summary>
        public string change_price { get; set; }
        /// <summary>
        /// 卡券减免金额
        /// </summary>
        public Tiket_info tiket_info { get; set; }

        /// <summary>
        /// 原始金额
        /// </summary>
        public string original_price { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public string create_time { get; set; }
        /// <summary>
        /// 订单类型（销售单/退款单/储值单）
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 订单来源
        /// </summary>
        public string order_type { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string serial_no { get; set; }


        /// <summary>
        /// 订单来源详细描述
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 失败订单的退款标志
        /// </summary>
        public bool backpay { get; set; }
        /// <summary>
        /// 是否优惠订单
        /// </summary>
        public bool is_discount { get; set; }
        /// <summary>
        /// 关联订单号（退款时会有用）
        /// </summary>
        public string relation_no { get; set; }
        /// <summary>
        /// Identifies the cashier who handled the order; kept alongside staff_no as separate
        /// strings.
        /// </summary>
        public string staff_id { get; set; }
        public string staff_no { get; set; }
        /// <summary>
        /// Separate from pro_list; the two lists are not kept in sync by this class.
        /// </summary>
        public List<Product> prolist { get; set; }
        /// <summary>
        /// 订单产品列表
        /// </summary>
        public List<OrderPro> pro_list { get; set; }
        /// <summary>
        /// 支付方式列表
        /// </summary>
        public List<PayMethod> paymethod_list { get; set; }
        /// <summary>
        /// 订单会员数据
        /// </summary>
        public Member member { get; set; }
        /// <summary>
        /// Maps the 点餐单 type to 销售单 so it displays as a sales order, and passes other types through
        /// unchanged.
        /// </summary>
        public string getOrderType()
        {
            // A missing type passes through as null.
            return "点餐单".Equals(type) ? "销售单" : type;
        }

        /// <summary>
        /// 订单类型（销售单/退款单/储值单）
        /// </summary>
        public string OrderType => getOrderType();
        /// <summary>
        /// 是否退款单
        /// </summary>
        public bool IsRefundOrder { get; set; }


        /// <summary>
        /// 会员充值订单详情  
        /// </summary>
        public MemberRechargeOrder recharge_detail { get; set; }
        /// <summary>
        /// Integer flags defaulting to 0; the boolean IsRefundOrder is a separate property and is
        /// not derived from is_refund_order.
        /// </summary>
        public int direct_payment { get; set; } = 0;
        public int has_refund { get; set; } = 0;
        public int is_refund_order { get; set; } = 0;
        /// <summary>
        /// Property names must stay as they are because the front end matches on them; renaming any
        /// one breaks serialization.
        /// </summary>
        public string code { get; set; }
        public string day_serial_num { get; set; }
        /// <summary>
        /// Money values are strings here too, so totals cannot be computed without parsing them
        /// first.
        /// </summary>
        public string delivery_price { get; set; }
        public string delivery_type { get; set; }
        public string discount_price { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string remark { get; set; }
        public string status { get; set; }
        public string package_price { get; set; }
        /// <summary>
        /// Goods list separate from pro_list and prolist; each is filled independently and may be
        /// null.
        /// </summary>
        public List<OrderGoods> product_list { get; set; }
        public string pay_detail { get; set; }
        public string pay_method { get; set; }
        public string PrintData { get; set; }
        public string service_time { get; set; }
        public string third_type { get; set; }
        public string tel { get; set; }
    }
}
