/*
 * Builds the payload for syncing a finished order. The constructor flattens an Order into an
 * OrderInfo, an optional VipInfo, one Pro per item and one Pay per payment. It also changes the
 * order it reads: items without a sale staff get the order's sale staff, and item discounts with a
 * rate above 1 are cancelled. When QtUtils reports enabled, it also fills IotParams from the
 * payment list, picking one openid and pay number, a trade source and shop-level values. Print
 * data and bonus info are attached later through the two setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.abcp;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.shop.model
{
    public class SyncOrderModel
    {
        /// <summary>
        /// vip_info stays null for orders without a logged-in member, and iot_params stays null
        /// when QtUtils is disabled.
        /// </summary>
        public OrderInfo order_info;
        public VipInfo vip_info;
        public VipPayInfoModel bonus_info;
        public string print_data;
        public IotParams iot_params;

        /// <summary>
        /// Start out empty, so an order with no items or payments still yields empty lists rather
        /// than null.
        /// </summary>
        public List<Pay> order_pay = new List<Pay>();
        public List<Pro> order_pro = new List<Pro>();

        public void setUpdateBonusInfo(VipPayInfoModel updateBonusInfo)
        {
            bonus_info = updateBonusInfo;
        }

        public void SetPrintData(string printdata)
        {
            print_data = printdata;
        }

        public SyncOrderModel(Order order)
        {
            // Only items whose SaleStaff is null receive the order-level staff; items with their
            // own staff keep it. This runs before the Pro objects are built, so their
            // sale_staff_id includes it.
            if (order.sale_staff != null)
            {
                foreach (OrderPro orderPro in order.pro_list.Where(orderPro => orderPro.SaleStaff == null))
                {
                    orderPro.SaleStaff = order.sale_staff;
                }
            }

            order_info = new OrderInfo(order);
            if (order.isLogined())
            {
                vip_info = new VipInfo(order.member);
            }

            foreach (var orderPro in order.pro_list)
            {
                order_pro.Add(new Pro(orderPro));
            }

            foreach (var pay in order.pay_list)
            {
                order_pay.Add(new Pay(pay));
            }

            // When QtUtils is not enabled, the constructor stops here and iot_params stays null.
            if (!QtUtils.Enable())
                return;

            //支付宝相关信息同步
            iot_params = new IotParams();
            string pay_no = "";
            string openid = "";
            // Walks the payments from last to first. A "支付宝支付" entry always overwrites openid and
            // pay_no, while a "微信支付" entry fills them only if pay_no is still empty. Example:
            // [微信支付 A, 支付宝支付 B, 微信支付 C] gives C at i=2; B overwrites it at i=1; A is skipped at
            // i=0, so B is kept.
            for (int i = order.pay_list.Count - 1; i >= 0; i--)
            {
                var payMethod = order.pay_list[i];
                switch (payMethod.name)
                {
                    case "支付宝支付":
                        openid = payMethod.openid;
                        pay_no = payMethod.pay_no;
                        break;
                    case "微信支付":
                        if (!string.IsNullOrEmpty(pay_no))
                            break;
                        openid = payMethod.openid;
                        pay_no = payMethod.pay_no;
                        break;
                    default:
                        break;
                }

                // The type check comes after the switch, so entries of other types still supply
                // openid and pay_no but not trade_source.
                if (!payMethod.type.Equals("支付"))
                    continue;
                var tradeSource = "other";
                if (payMethod.is_face_pay)
                {
                    tradeSource = "face";
                }
                else if (payMethod.is_barcode_pay)
                {
                    tradeSource = "barcode";
                }

                // Overwritten by every "支付" entry, so the one with the lowest index wins. Face pay
                // takes precedence over barcode, and anything else is "other". If no entry
                // qualifies, trade_source stays null.
                iot_params.trade_source = tradeSource;
            }

            var no = order.getNo();
            // The order number is mapped through QtUtils before it is sent.
            iot_params.no = QtUtils.Get().getTradeNoPayOrderNo(no);
            iot_params.pay_no = pay_no;
            try
            {
                // If GetBizTid throws, the exception is dropped and biz_tid stays null, while the
                // rest of the payload is still built.
                iot_params.biz_tid = QtUtils.Get().GetBizTid();
            }
            catch (System.Exception)
            {
            }

            iot_params.app_id = "YOUR_ALIPAY_APP_ID";
            iot_params.biz_app_id = "YOUR_ALIPAY_APP_ID";
            iot_params.pay_status = "success";
            iot_params.shop_id = ShopConfigUtils.Get().GetShop().id;
            // ali_customer_id stays null when no payment supplied an openid.
            if (!string.IsNullOrEmpty(openid))
            {
                iot_params.ali_customer_id = openid;
            }
            // Sent as raw floats here, whereas OrderInfo formats change_price as text.
            iot_params.change_price = order.change_price;
            iot_params.save_price = order.save_price;
        }
    }

    /// <summary>
    /// Order header of the sync payload. vip_no, staff_id, change_price and shoppe_code stay null
    /// when their source is absent.
    /// </summary>
    public class OrderInfo
    {
        public string create_time;
        public string finish_time;
        public string no;
        public float original_price;
        public float price;
        public string serial_no;
        public string staff_id;
        public string vip_no;
        public string remark;
        public string change_price;
        public string shoppe_code;

        public OrderInfo(Order order)
        {
            create_time = order.create_time;
            finish_time = order.finish_time;
            original_price = order.getProOriginalPrice();
            price = order.getPayTypePrice();
            serial_no = order.getSerialNoStr();
            if (order.isLogined())
            {
                vip_no = order.member.vip_no;
            }

            if (order.staff != null)
            {
                staff_id = order.staff.id;
            }

            remark = order.remark;
            no = order.getNo();
            // change_price is set only when the value trimmed to 2 decimals is above zero, and is
            // then formatted with "F". For example, 0.004 becomes 0 and is dropped; zero or
            // negative change also leaves it null.
            var decChangeP = DecimalUtils.Trim2decimal(order.change_price, 2);
            if (decChangeP > 0m)
            {
                change_price = decChangeP.ToString("F");
            }

            if (!order.shoppe_code.IsEmpty())
            {
                shoppe_code = order.shoppe_code;
            }
        }
    }

    /// <summary>
    /// Member identity copied from the order's member; it is built only for orders with a logged-in
    /// member.
    /// </summary>
    public class VipInfo
    {
        public string vip_no;
        public string name;
        public string tel;
        public string bt_no;

        public VipInfo(Member member)
        {
            vip_no = member.vip_no;
            name = member.name;
            tel = member.tel;
            bt_no = member.bt_no;
        }
    }

    /// <summary>
    /// One payment line of the sync payload; vip_no is taken from the payment's card_no.
    /// </summary>
    public class Pay
    {
        public string name;
        public float price;
        public string type;
        public string pay_no;
        public string third_no;
        public float fee;
        public float fee_back_price;
        public string openid;
        public string sn;
        public string pay_type;
        public string vip_no;
        public string transaction_id;
        public string auth_code;
        public string pay_scene;
        public bool is_coupon;
        public Dictionary<string, Map<string, object>>.ValueCollection shoppingcardinfo { get; set; }

        public Pay(PayMethod pay)
        {
            fee = pay.fee;
            fee_back_price = pay.fee_back_price;
            shoppingcardinfo = pay.shoppingcardinfo;
            vip_no = pay.card_no;
            type = pay.type;
            name = pay.name;
            price = pay.price;
            auth_code = pay.auth_code;
            transaction_id = pay.transaction_id;
            // pay_no and third_no are copied only when pay_no is non-empty. pay_type and pay_scene
            // also need an auth_code: face payments get "face_pay" with "security_code", and
            // others get "micro_pay" with an empty scene.
            if (!string.IsNullOrEmpty(pay.pay_no))
            {
                pay_no = pay.pay_no;
                third_no = pay.third_no;
                if (!string.IsNullOrEmpty(pay.auth_code))
                {
                    pay_type = pay.is_face_pay ? "face_pay" : "micro_pay";
                    pay_scene = pay.is_face_pay ? "security_code" : "";
                }
            }

            is_coupon = pay.is_coupon;
            openid = pay.openid;
            sn = pay.sn;
        }
    }

    /// <summary>
    /// One item line of the payload. Numbers are sent as formatted strings. remark, activity_id and
    /// promotion_no default to "", so absent values are sent as empty text.
    /// </summary>
    public class Pro
    {
        public string proid;
        public string cate_id;
        public string style_id;
        public string type;
        public string name;
        public string price;
        public string num;
        public string unit_name;
        public string bar_code;
        public string is_present;
        public string remark = "";
        public float discount_percent;
        public string sale_staff_id;
        public string original_price;
        public string totailprice;
        public string return_rate;
        public string activity_id = "";
        public string promotion_no = "";
        public string supplier_id = "";

        public Pro(OrderPro orderPro)
        {
            proid = orderPro.ProId;
            cate_id = orderPro.CateId;
            style_id = orderPro.StyleId;
            type = orderPro.Type;
            name = orderPro.Name;
            bar_code = orderPro.Barcode;
            supplier_id = orderPro.SupplierId;
            // For loose items, loose_bar_code replaces the regular bar code when it is non-empty.
            if (orderPro.IsLoose)
            {
                if (!string.IsNullOrEmpty(orderPro.loose_bar_code))
                {
                    bar_code = orderPro.loose_bar_code;
                }
            }

            is_present = orderPro.IsGift ? "Y" : "N";
            // A rate above 1 is cancelled on the source item before any price is read, so price
            // and discount_percent reflect the item after CancelDiscount.
            if (orderPro.GetDiscountRate() > 1f)
                orderPro.CancelDiscount();
            price = orderPro.GetSingleRealPrice().ToString() ?? "";
            // Scaled by 10; for example, a rate of 0.85 is sent as 8.5.
            discount_percent = orderPro.GetDiscountRate() * 10;
            // The quantity is formatted through Trim2Str with 6, and the original price below with
            // 2.
            num = orderPro.Num.Trim2Str(6);
            unit_name = orderPro.UnitName;
            original_price = orderPro.GetSingleOriginalPrice().Trim2Str(2);
            if (orderPro.SaleStaff != null)
                sale_staff_id = orderPro.SaleStaff.id;
            if (!string.IsNullOrEmpty(orderPro.Remark))
                remark = orderPro.Remark;
            if (orderPro.SaleStaff != null)
                sale_staff_id = orderPro.SaleStaff.id;

            if (!TextUtils.isEmpty(orderPro.PromotionId))
                activity_id = orderPro.PromotionId;
            if (!TextUtils.isEmpty(orderPro.PromotionPlanNo))
                promotion_no = orderPro.PromotionPlanNo;

            // totailprice is sent only when the total is positive, the price is the original one,
            // it was not changed by hand, and Num equals OriginalNum within 0.0001; otherwise it
            // stays null.
            if (orderPro.TotalPrice > 0 && orderPro.IsOriginalPrice && !orderPro.IsHandChangePrice &&
                Math.Abs(orderPro.OriginalNum - orderPro.Num) < 0.0001)
            {
                totailprice = orderPro.TotalPrice.Format();
            }
        }
    }

    /// <summary>
    /// Payment-side details that SyncOrderModel fills only when QtUtils is enabled.
    /// </summary>
    public class IotParams
    {
        public string trade_source { get; set; }

        /// <summary>
        /// 支付宝支付信息
        /// </summary>
        public string no { get; set; }

        public string pay_no { get; set; }
        public string biz_tid { get; set; }
        public string app_id { get; set; }
        public string biz_app_id { get; set; }
        public string pid { get; set; }
        public string smid { get; set; }
        public string ali_customer_id { get; set; }
        public string pay_status { get; set; }
        public string shop_id { get; set; }
        public float change_price { get; set; }
        public float save_price { get; set; }
    }
}
