/*
 * Finishes an order after its final payment by deducting member bonus points, consuming shopping
 * cards online and verifying coupons, in that order, each through a synchronous HTTP post. Go
 * first runs the bonus step, then sorts the unpaid lines of the order's pay_list into a card list
 * and a coupon list, and hands each non-empty list to its routine. Each step marks lines paid when
 * the server accepts them, so a later run skips them. Shopping-card lines are removed from the
 * order and replaced by a merged 购物卡 line and, if gift money was spent, a 购物卡赠送金 line, which are
 * delivered through ActionOnAddPay on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shoppingcard;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    /// <summary>
    /// 支付完成最终结算后的统一处理后续：
	///	包括：积分抵扣、消费购物卡、核销优惠券
    /// </summary>
    public class FinalPayTask : BaseTask<bool>
    {
        /// <summary>
        /// Receives the merged shopping-card lines; if it is null, those lines are built but not
        /// delivered.
        /// </summary>
        public Action<PayMethod> ActionOnAddPay { get; set; }

        private Order mOrder;
        private string mOrderNo;

        public FinalPayTask(Order order) : base()
        {
            mOrder = order;
            mOrderNo = mOrder.getNo();
        }

        protected override bool Go()
        {
            // In practice mode nothing is posted and no line is marked paid; the task just reports
            // success.
            if (GlobalSetting.Get().CommonSetting.PracticeMode) return true;
            var order = mOrder;
            // On success this marks the bonus line paid and recounts the order's discount price
            // before the other lines are sorted.
            deductBonus();

            var listShoppingCard = new List<PayMethod>();
            var listCoupon = new List<PayMethod>();
            foreach (var method in order.pay_list)
            {
                var name = method.name;
                // Only unpaid lines of type 支付 named 购物卡 or 购物卡赠送金 go to card consumption; lines
                // that match neither rule are left untouched.
                if (method.type.Equals("支付") && !method.paid &&
                    (name.Equals("购物卡") || name.Equals("购物卡赠送金")))
                {
                    if (IsEmpty(method.card_no)) Error("错误的购物卡号", "1");
                    listShoppingCard.Add(method);
                }
                else if (method.is_coupon && method.Type.Equals("优惠") && !method.paid)
                {
                    if (IsEmpty(method.card_no)) Error("错误的优惠券号:" + method.name, "1");
                        listCoupon.Add(method);
                }
            }

            if (listShoppingCard.Count > 0)
            {
                ConsumeShoppingCardPay(listShoppingCard);
            }

            if (listCoupon.Count > 0)
                ConsumeCoupon(listCoupon);

            return true;
        }

        //抵扣积分
        private void deductBonus()
        {
            var order = mOrder;
            // Nothing happens when the order has no bonus line or it is already paid, so repeated
            // runs do not deduct twice.
            var method = order.getBonusTradePay();
            if (method == null || method.paid) return;
            var member = order.member;
            if (member == null) Error("抵抗积分需先登录会员", "1");
            //会员卡号
            var card_no = member.card_no;
            //积分抵扣数量
            var deduct_bonus = method.deduct_bonus;
            //积分抵扣金额
            var deduct_price = method.price;
            
            if (TextUtils.isEmpty(card_no)) Error("会员号为空", "1");

            var map = new ParamsMap()
                .Put("card_no", card_no)
                .Put("bonus_price", deduct_price)
                .Put("bonus_num", -deduct_bonus)
                .Put("order_no", mOrderNo);
            var result = HttpRequester.PostSync<UpdateBonusResult>(ApiClient.UPDATE_BONUS, map);
            if (result == null)
            {
                Error("会员积分抵扣失败", "1");
            }

            // Only a successful reply marks the line paid and stamps the member's card number on
            // it; a failed reply passes the server message to Error.
            if (result.IsSucceed())
            {
                method.paid = true;
                method.card_no = card_no;
                order.recountDiscountPrice();
            }
            else
            {
                Error(result.getErrMsg(), "1");
            }
        }

        /// <summary>
        /// 优惠劵核销
        /// </summary>
        private void ConsumeCoupon(List<PayMethod> listCoupon)
        {
            // One map is reused for every single-coupon request, and REPLACE overwrites no with
            // the current coupon's number each time.
            Map<string, string> map = new Map<string, string>();
            map.Put("order_no", mOrderNo, KeyAlreadyExistAction.REPLACE);
            string cardNos = "";

            foreach (var method in listCoupon.Where(method => !method.paid))
            {
                map.Put("no", method.card_no, KeyAlreadyExistAction.REPLACE);
                //非扫优惠券，核销新的优惠券
                if (!method.is_scan_voucher && method.card_no.NotEmpty())
                {
                    cardNos+=method.card_no+",";
                }
                else
                {
                    var result = HttpRequester.PostSync<VerifyCouponResult>(ApiClient.VERIFY_COUPON_BY_NO_CPT, map);
                    if (result?.result == null) Error("优惠券核销失败："+method.name, "1");
                    if (!result.IsSucceed()) Error(result.getErrMsg(), "1");
                    method.paid = true;
                }
            }

            if(StringExtensions.IsEmpty(cardNos)) return;

            //多券核销接口
            map.Clear();
            map.Put("orderNo", mOrderNo, KeyAlreadyExistAction.REPLACE);
            // Drops the trailing comma, so "A1,B2," becomes "A1,B2"; note that the batch call uses
            // the key orderNo, not order_no.
            cardNos = (cardNos.Substring(0, cardNos.Length - 1));  //去掉最后一个 ,
            map.Put("no", cardNos, KeyAlreadyExistAction.REPLACE);
            var resultVipCoupons = HttpRequester.PostSync<VerifyVipCouponResult>(ApiClient.VERIFY_VIP_COUPONS, map);
            if (resultVipCoupons == null) Error("优惠券核销失败", "1");
            if (!resultVipCoupons.IsSucceed()) Error(resultVipCoupons.getErrMsg(), "1");

            var resultResult = resultVipCoupons?.result;
            // An empty result text means every batched coupon was accepted. Otherwise, coupons
            // whose number does not appear in the text are marked paid, and the text is passed to
            // Error. For example, result "B2" with coupons A1 and B2 marks A1 paid and reports
            // "B2".
            if (StringExtensions.IsEmpty(resultResult))
            {
                foreach (var method in listCoupon.Where(p => !p.paid))
                {
                    method.paid = true;
                }
            }
            else
            {
                //进行匹配
                foreach (var method in listCoupon.Where(p => !resultResult.Contains(p.card_no)))
                {
                    method.paid = true;
                }
                Error(resultResult, "1");
            }
        }

        /// <summary>
        /// 购物卡线上消费
        /// </summary>
        private void ConsumeShoppingCardPay(List<PayMethod> list)
        {
            // Groups lines by card number, so one card's 购物卡 and 购物卡赠送金 lines become one entry
            // with price and handsel_price. A second line of the same name on the same card
            // adds its amount to the earlier one.
            Map<string, Map<string, object>> map = new Map<string, Map<string, object>>();
            foreach (var method in list)
            {
                var methodCardNo = method.card_no;
                var name = method.name;
                var price = method.price;

                if (!map.ContainsKey(methodCardNo))
                {
                    var value = new Map<string, object>();
                    value.Put("card_no", methodCardNo, KeyAlreadyExistAction.REPLACE);
                    value.Put("price", 0, KeyAlreadyExistAction.REPLACE);
                    value.Put("handsel_price", 0, KeyAlreadyExistAction.REPLACE);
                    map.Put(methodCardNo, value, KeyAlreadyExistAction.REPLACE);
                }
                var info = map.Get(methodCardNo);
                var key = name.Equals("购物卡赠送金") ? "handsel_price" : "price";
                // Amounts add up as float; for example, card A with 购物卡 lines of 20 and 10 ends
                // with price 30 and handsel_price 0.
                info.Put(key, Convert.ToSingle(info.Get(key)) + price, KeyAlreadyExistAction.REPLACE);
            }

            // The request sends the current staff id, the order number as no, and the grouped card
            // entries as a JSON array in card_info.
            ParamsMap params1 = Map("staff_id", ShopConfigUtils.Get().GetCurStaff().id)
                .Put("no", mOrderNo)
                .Put("card_info", JsonUtils.ToJson(map.Values));

            var result = HttpRequester.PostSync<ShoppingCardPayResult>(ApiClient.SHOPPING_CARD_PAY, params1);
            // If the reply or its result is missing, or the reply reports failure, every card line
            // is removed from the order before the error is reported.
            if (result?.result == null)
            {
                var errmsg = "购物卡消费失败";
                if (result != null && !string.IsNullOrEmpty(result.errmsg))
                    errmsg = result.errmsg;
                foreach (var method in list)
                {
                    mOrder.RemovePay(method);
                }
                Error(errmsg, "1");
            }
            if (result != null && !result.IsSucceed())
            {
                foreach (var method in list)
                {
                    mOrder.RemovePay(method);
                }
                Error(result.getErrMsg(), "1");
            }

            //该支付成功需要生成二条记录，计算出消费的总额
            float priceShoppingCard = 0, priceGiftCard = 0;
            string cardNo = "", balanceResult = "";
            foreach (var method in list)
            {
                if (method.name.Equals("购物卡赠送金"))
                {
                    priceGiftCard += method.price;
                    cardNo = method.card_no;
                }
                else
                {
                    priceShoppingCard += method.price;
                    cardNo = method.card_no;
                }
            }
            // The merged line carries the shopping-card total trimmed to two decimals, the grouped
            // card entries and the server's pay number, and is already marked paid.
            var payMethodWallet = new PayMethod("购物卡",
                    DecimalUtils.Trim(priceShoppingCard, 2), 0)
            {
                shoppingcardinfo = map.Values,
                pay_no = result?.result.no,
                paid = true
            };
            bool multiCard = false;
            if (result.result.info != null)
            {
                payMethodWallet.balance = "";
                var size = result.result.info.Count;
                // With more than one card, each card's text also gets the amount of the first list
                // line for that card, and cards are separated by a line break.
                multiCard = size > 1;
                for (var i = 0; i < size; i++)
                {
                    ShoppingCard card = result.result.info[i];
                    var length = card.no.Length;
                    string maskedCardNo;
                    // Masks the number by its length: 11 or more characters keeps three at each
                    // end (12345678901 becomes 123****901), 5 to 10 keeps two (1234567 becomes
                    // 12*67), 3 or 4 keeps one (abcd becomes a*d), 2 keeps the last (ab becomes
                    // *b), and 1 is shown as is.
                    maskedCardNo = length >= 5
                        ? length >= 11
                            ? card.no.Substring(0, 3) + "****" + card.no.Substring(length - 3, 3)
                            : card.no.Substring(0, 2) + "*" + card.no.Substring(length - 2, 2)
                        : length >= 3
                            ? card.no.Substring(0, 1) + "*" + card.no.Substring(length - 1, 1)
                            : length == 2 ? "*" + card.no.Substring(1, 1) : length == 1 ? card.no : "";
                    payMethodWallet.balance += "  卡号:" + maskedCardNo +
                                                "，余额:" + DecimalUtils.Format(card.getPrice()) +
                                                (card.getGiftPrice() > 0 ? "，赠送金余额:" + DecimalUtils.Format(card.getGiftPrice()) : "");
                    // This holds the balance text before any consumption amount is added; with a
                    // single card the gift line reuses it below.
                    balanceResult = payMethodWallet.balance;
                    if (multiCard)
                    {
                        foreach (var method in list.Where(method => method.card_no.Equals(card.no)))
                        {
                            payMethodWallet.balance += "，消费:" + DecimalUtils.Format(method.price);
                            break;
                        }
                    }
                    payMethodWallet.card_no += card.no + "、";
                    if (multiCard && i != size - 1) payMethodWallet.balance +="\r\n";
                }
            }

            // After this, only the merged lines delivered through ActionOnAddPay stand for the
            // cards.
            foreach (var method in list)
            {
                mOrder.pay_list.Remove(method);
            }

            //生成支付信息
            RunOnUIThread(() => { ActionOnAddPay?.Invoke(payMethodWallet); });
            
            // A gift line is built only when gift money was spent; it shares the pay number of the
            // merged line.
            if (priceGiftCard <= 0) return;
            var payMethodGift = new PayMethod("购物卡赠送金",
                DecimalUtils.Trim(priceGiftCard, 2), 0);
            if (!multiCard && balanceResult.NotEmpty())
                payMethodGift.balance = balanceResult;
            payMethodGift.pay_no = result.result.no;
            payMethodGift.card_no = cardNo;
            payMethodGift.paid = true;
            RunOnUIThread(() => { ActionOnAddPay?.Invoke(payMethodGift); });
        }
    }
}
