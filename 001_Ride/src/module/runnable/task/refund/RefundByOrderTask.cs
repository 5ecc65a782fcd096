/*
 * Undoes the given payments on an order. Each paid entry is handled by its kind. Discount, gift
 * and member-price entries are cancelled on the order. Shopping-card, wallet and bonus entries are
 * refunded through the server, and the local member balances are adjusted. Verified coupons are
 * cancelled, and all other entries are only dropped from the order's pay_list. The first failing
 * request stops the task with Error, and entries handled before it stay removed or cancelled.
 */
using System;
using System.Collections.Generic;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;


namespace Ride.module.runnable.task.refund;

public class RefundByOrderTask : BaseTask<bool>
{
    private Order mOrder;
    private List<PayMethod> mListPay;

    public RefundByOrderTask(Order order, params PayMethod[] payList)
    {
        mOrder = order;
        // Copies the params array into a new list, so removing entries from mOrder.pay_list inside
        // the loop does not disturb the iteration.
        mListPay = new List<PayMethod>(payList);
    }

    protected override bool Go()
    {
        // An empty list fails the task before anything is changed.
        if (mListPay == null || mListPay.Count == 0) Error("没有需要退款的支付");
        foreach (var payMethod in mListPay)
        {
            // Unpaid entries are dropped without any request.
            if (!payMethod.paid)
            {
                mOrder.pay_list.Remove(payMethod);
                continue;
            }

            // Discount, gift and member-price entries stay in pay_list; only the order's matching
            // cancel method runs.
            if (payMethod.isDiscount())
            {
                mOrder.cancelDiscount();
                continue;
            }

            if (payMethod.isGift())
            {
                mOrder.cancelGift();
                continue;
            }

            if (payMethod.isVipPriceDiscount())
            {
                mOrder.cancelVipPrice();
                continue;
            }

            if (payMethod.isShoppingCard())
            {
                var payNo = payMethod.pay_no;
                // An empty pay_no skips the request, but the entry is still removed.
                if (!string.IsNullOrEmpty(payNo))
                {
                    var result = HttpRequester.PostSync<BaseResult>(ApiClient.REFUND_SHOPPING_CARD_PAY,
                        Map("no", payNo));
                    if (result is null)
                    {
                        Error("购物卡退款失败：网络不给力");
                    }
                    else if (!result.IsSucceed())
                    {
                        Error("购物卡退款失败：" + result.errmsg);
                    }
                }

                mOrder.pay_list.Remove(payMethod);
                continue;
            }

            if (payMethod.isWallet() || payMethod.isGiveWallet())
            {
                var payNo = payMethod.pay_no;
                if (!string.IsNullOrEmpty(payNo))
                {
                    var result = HttpRequester.PostSync<BaseResult>(ApiClient.WALLET_PAY_REFUND,
                        Map("pay_no", payNo));
                    if (result is null)
                    {
                        Error("余额退款失败：网络不给力");
                    }
                    else if (!result.IsSucceed())
                    {
                        Error("余额退款失败：" + result.errmsg);
                    }
                }

                var member = mOrder.member;
                // The refunded price is added back to the local member wallet, trimmed to two
                // decimals by DecimalUtils, only when the payment's card matches the order's
                // member; this happens even when an empty pay_no skipped the request.
                if (!string.IsNullOrEmpty(payMethod.card_no) && member != null &&
                    member.getCardNo().Equals(payMethod.card_no))
                {
                    member.wallet = DecimalUtils.Format(DecimalUtils.Trim(member.wallet, 2) + payMethod.price);
                }

                mOrder.pay_list.Remove(payMethod);
                continue;
            }

            if (payMethod.isBonusPay())
            {
                var payNo = payMethod.pay_no;
                if (!string.IsNullOrEmpty(payNo))
                {
                    var res = HttpRequester.PostSync<LorsaliaResult<Member>>(ApiClient.BONUS_REFUND,
                        Map("no", payNo));
                    if (res is null)
                    {
                        Error("积分退款失败：网络不给力");
                    }
                    else if (!res.IsSucceed())
                    {
                        Error("积分退款失败：" + res.getErrMsg());
                    }

                    var member = mOrder.member;
                    // The member's bonus is replaced with the server's figure only when the
                    // returned member has the same card number.
                    if ((res?.data is not null) && res.data.getCardNo().Equals(member.getCardNo()))
                    {
                        member.bonus = res.data.bonus;
                    }
                }

                mOrder.pay_list.Remove(payMethod);
                continue;
            }

            // A coupon entry counts only when it has a coupon_id. The request sends the entry's
            // order_no and its id as verify_id, and paid is cleared before the entry is removed.
            if (payMethod.is_coupon && payMethod.coupon_id.NotEmpty())
            {
                var paramsMap = Map();
                paramsMap.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                paramsMap.Put("no", payMethod.order_no);
                paramsMap.Put("verify_id", payMethod.id);

                var result =
                    HttpRequester.PostSync<BaseResult>(ApiClient.CANCEL_VERIFY, paramsMap);

                // Error throws, so the IsSucceed check on the next line is never reached with a
                // null result.
                if (result is null) Error("撤销团购券失败：" + payMethod.name);
                if (!result.IsSucceed()) Error(result.getErrMsg());

                payMethod.paid = false;
                mOrder.pay_list.Remove(payMethod);
                continue;
            }

            // Any other kind of entry is removed locally, with no request.
            mOrder.pay_list.Remove(payMethod);
        }

        // Reached only after every entry has been processed, so Data is always true.
        return true;
    }
}
