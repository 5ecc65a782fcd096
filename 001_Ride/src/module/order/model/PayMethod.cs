/*
 * Represents one entry in an order's list of money received or taken off, where type separates
 * payments ("支付", the default) from discounts ("优惠"). Nearly every predicate compares name with a
 * fixed Chinese string, and the discount predicates also require type "优惠", so a renamed string
 * here stops the match without any error. The static factories set name, type and paid together.
 * Locally computed discounts and already-settled entries come out paid; vouchers, the 美团 and 抖音
 * voucher payments and 积分换购 start unpaid. overlap() reads type to decide whether several entries
 * of a kind may stand side by side.
 */
using System.Collections.Generic;
using Ride.module.coupon;
using Ride.net.result;
using Ride.util;

namespace Ride.module.order.model
{
    /// <summary>
    /// 订单的一条收款或优惠。type 为 "支付"（实收）或 "优惠"（抵减），name 为支付方式或优惠名称
    /// </summary>
    public class PayMethod
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Both constructors leave this default in place, so an entry counts as a payment unless a
        /// factory switches it to "优惠".
        /// </summary>
        public string type { get; set; } = "支付";
        /// <summary>
        /// The amount counted against the order; UIPrice shows this value, not inputPrice.
        /// </summary>
        public float price { get; set; }
        /// <summary>
        /// 输入金额（现金可大于支付金额）
        /// </summary>
        public float inputPrice { get; set; }
        /// <summary>
        /// Starts false. Every NewDiscount factory, newBonusPayMethod and the two voucher discount
        /// factories set it true; the other factories leave it false.
        /// </summary>
        public bool paid { get; set; }
        public string pay_no { get; set; }
        public string order_no { get; set; }
        public string third_no { get; set; }
        public string first_no { get; set; }
        public string transaction_id { get; set; }
        public string auth_code { get; set; }
        public string openid { get; set; }
        public string sn { get; set; }
        public float fee { get; set; }
        public float fee_back_price { get; set; }
        public int direct_payment { get; set; }
        public bool is_face_pay { get; set; }
        public bool is_barcode_pay { get; set; }
        /// <summary>
        /// 会员卡号、购物卡号或券码
        /// </summary>
        public string card_no { get; set; }
        public string balance { get; set; }
        /// <summary>
        /// A Dictionary's ValueCollection is a live view of that dictionary's values, so later
        /// changes to the dictionary show through it.
        /// </summary>
        public Dictionary<string, Map<string, object>>.ValueCollection shoppingcardinfo { get; set; }
        public float deduct_bonus { get; set; }
        public bool is_auto { get; set; }
        public bool is_coupon { get; set; }
        public bool is_scan_voucher { get; set; }
        public string coupon_id { get; set; }
        public string promotion_id { get; set; }
        public string create_time { get; set; }

        /// <summary>
        /// Read-only views of name and type that follow any change to them.
        /// </summary>
        public string Name => name;
        public string Type => type;
        public string UIPrice => DecimalUtils.Format(price);

        public PayMethod()
        {
        }

        /// <summary>
        /// Leaves type as "支付" and paid false; the factories change these where needed.
        /// </summary>
        public PayMethod(string name, float price, float inputPrice)
        {
            this.name = name;
            this.price = price;
            this.inputPrice = inputPrice;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so a copy shares the same shoppingcardinfo collection with
        /// the original.
        /// </summary>
        public PayMethod copy()
        {
            return (PayMethod)MemberwiseClone();
        }

        /// <summary>
        /// 支付可叠加多条，优惠每种只保留一条
        /// </summary>
        public bool overlap()
        {
            // Only the exact string "支付" gives true; "优惠", any other string or null gives false.
            return type == "支付";
        }

        private bool IsDiscountOf(string discountName)
        {
            // Both must match: an entry named "打折" with type "支付" is not a discount by these
            // checks.
            return type == "优惠" && name == discountName;
        }

        /// <summary>
        /// Payment checks look only at name. isFacePay reads the is_face_pay flag instead, and
        /// isBonusDeduct is true for "积分支付" (a payment) and "积分换购" (a discount) alike.
        /// </summary>
        public bool isCashPay() => name == "现金支付";
        public bool isWeChatPay() => name == "微信支付";
        public bool isAlipayPay() => name == "支付宝支付";
        public bool isFacePay() => is_face_pay;
        public bool isWallet() => name == "余额支付";
        public bool isGiveWallet() => name == "会员赠送余额支付";
        public bool isBonusPay() => name == "积分支付";
        public bool isBonusDeduct() => name == "积分支付" || name == "积分换购";
        public bool isShoppingCard() => name == "购物卡" || name == "购物卡赠送金";

        /// <summary>
        /// Each of these goes through IsDiscountOf, so type must also be "优惠".
        /// </summary>
        public bool isDiscount() => IsDiscountOf("打折");
        public bool isGift() => IsDiscountOf("赠送");
        public bool isVipPriceDiscount() => IsDiscountOf("会员价优惠");
        public bool isBonusTrade() => IsDiscountOf("积分换购");
        public bool isPromotionPay() => IsDiscountOf("促销特价");
        public bool isMeetCountReducePromotionPay() => IsDiscountOf("满件活动");
        public bool isMeetPriceReducePromotionPay() => IsDiscountOf("满额优惠");
        public bool isComboReducePromotionPay() => IsDiscountOf("组合活动");
        public bool isSpecialComboReducePromotionPay() => IsDiscountOf("组合特价活动");
        public bool isProVipDiacountDatePay() => IsDiscountOf("VIP日特价");
        public bool isProExtraSpecialDiffPrice() => IsDiscountOf("超量特价");
        public bool isProSecondSpecialPriceDiffPrice() => IsDiscountOf("第二件特价");
        public bool isMassRetailPriceDiffPrice() => IsDiscountOf("量贩特价");
        public bool isVipDiscountQuotaReduce() => IsDiscountOf("会员折扣额度");

        /// <summary>
        /// 本地算出的优惠，生成即已结算
        /// </summary>
        private static PayMethod NewDiscount(string name, float price)
        {
            // inputPrice is 0 and paid is already true, so nothing later has to settle these
            // entries.
            return new PayMethod(name, price, 0) { type = "优惠", paid = true };
        }

        public static PayMethod newCleanFractionPaymethod(float price, bool isAuto)
        {
            // Same as the other local discounts, with is_auto also recorded; no predicate in this
            // class matches "抹零".
            var method = NewDiscount("抹零", price);
            method.is_auto = isAuto;
            return method;
        }

        public static PayMethod newNegotiatedPricePaymethod(float price) => NewDiscount("议价优惠", price);
        public static PayMethod newFriendVipPricePaymethod(float price) => NewDiscount("好友会员价优惠", price);
        public static PayMethod newDiscountPaymethod(float price) => NewDiscount("打折", price);
        public static PayMethod newGiftPaymethod(float price) => NewDiscount("赠送", price);
        public static PayMethod newVipPricePaymethod(float price) => NewDiscount("会员价优惠", price);
        public static PayMethod newPromotionPaymethod(float price) => NewDiscount("促销特价", price);
        public static PayMethod newMeetCountReducePayMethod(float price) => NewDiscount("满件活动", price);
        public static PayMethod newComboReducePayMethod(float price) => NewDiscount("组合活动", price);
        public static PayMethod newSpecialComboReducePayMethod(float price) => NewDiscount("组合特价活动", price);
        public static PayMethod NewProVipDiacountDatePayMethodrice(float price) => NewDiscount("VIP日特价", price);
        public static PayMethod NewProExtraSpecialDiffPrice(float price) => NewDiscount("超量特价", price);
        public static PayMethod NewProSecondSpecialPriceDiffPrice(float price) => NewDiscount("第二件特价", price);
        public static PayMethod NewProMassRetailPriceDiffPrice(float price) => NewDiscount("量贩特价", price);

        /// <summary>
        /// The only NewDiscount factory that records which promotion produced the amount.
        /// </summary>
        public static PayMethod newMeetPriceReducePayMethod(float price, string promotionId)
        {
            var method = NewDiscount("满额优惠", price);
            method.promotion_id = promotionId;
            return method;
        }

        /// <summary>
        /// 积分换购：结算时才扣积分（FinalPayTask），扣后置 paid
        /// </summary>
        public static PayMethod newBonusTradePayMethod(float price, float deductBonus, string orderNo)
        {
            // Unlike NewDiscount, paid stays false. deduct_bonus holds the points to take, and
            // price holds the money they stand for.
            return new PayMethod("积分换购", price, 0) { type = "优惠", deduct_bonus = deductBonus, order_no = orderNo };
        }

        /// <summary>
        /// 积分支付：服务端已扣积分
        /// </summary>
        public static PayMethod newBonusPayMethod(BonusPayOrder order)
        {
            // type stays "支付". The bonus order's no, vip_no and biz_no go to pay_no, card_no and
            // order_no, and price and bonus are trimmed to two decimals.
            return new PayMethod("积分支付", DecimalUtils.Trim(order.price, 2), 0)
            {
                pay_no = order.no,
                card_no = order.vip_no,
                order_no = order.biz_no,
                deduct_bonus = DecimalUtils.Trim(order.bonus, 2),
                paid = true
            };
        }

        /// <summary>
        /// 优惠券：未核销，结算时核销（FinalPayTask），扫码券逐张核销
        /// </summary>
        public static PayMethod newVoucherPaymethod(Voucher voucher, string orderNo, bool isScanVoucher)
        {
            // The voucher's own name becomes name, so the IsDiscountOf predicates match it only if
            // it happens to equal one of their strings; paid stays false.
            return new PayMethod(voucher.name, DecimalUtils.Trim(voucher.price, 2), 0)
            {
                type = "优惠",
                card_no = voucher.no,
                order_no = orderNo,
                is_coupon = true,
                is_scan_voucher = isScanVoucher
            };
        }

        /// <summary>
        /// 美团团购券入账金额，核销成功后由调用方置 paid
        /// </summary>
        public static PayMethod NewMtVoucherPaymethod(MtAndDyVoucher voucher, string orderNo, float price)
        {
            // Counted as a payment (type "支付"), unpaid. coupon_list[0] is read directly, so an
            // empty list throws here.
            return new PayMethod("美团优惠券", price, 0)
            {
                card_no = voucher.coupon_list[0].code,
                coupon_id = voucher.coupon_id,
                order_no = orderNo,
                is_coupon = true
            };
        }

        /// <summary>
        /// 美团团购券面值超出入账的部分，已核销后生成
        /// </summary>
        public static PayMethod NewMtVoucherDiscountPaymethod(MtAndDyVoucher voucher, string orderNo, float price)
        {
            // Builds the payment row, then turns it into a paid discount. For example, a voucher
            // worth 50 of which 40 is entered as payment gets this row with price 10.
            var method = NewMtVoucherPaymethod(voucher, orderNo, price);
            method.type = "优惠";
            method.paid = true;
            return method;
        }

        public static PayMethod NewDYVoucherPaymethod(MtAndDy voucher, string couponId, string orderNo, float price)
        {
            // The coupon id comes in as an argument rather than from the voucher; the row is an
            // unpaid payment.
            return new PayMethod("抖音优惠券", price, 0)
            {
                card_no = voucher.code,
                coupon_id = couponId,
                order_no = orderNo,
                is_coupon = true
            };
        }

        public static PayMethod NewDYVoucherDiscountPaymethod(MtAndDy voucher, string couponId, string orderNo, float price)
        {
            // The arguments pick the string overload below; this overload only adds card_no from
            // voucher.code.
            var method = NewDYVoucherDiscountPaymethod(couponId, orderNo, price);
            method.card_no = voucher.code;
            return method;
        }

        /// <summary>
        /// A paid discount with no card_no, for callers that hold only the coupon id.
        /// </summary>
        public static PayMethod NewDYVoucherDiscountPaymethod(string couponId, string orderNo, float price)
        {
            return new PayMethod("抖音优惠券", price, 0)
            {
                type = "优惠",
                coupon_id = couponId,
                order_no = orderNo,
                is_coupon = true,
                paid = true
            };
        }
    }
}
