/*
 * Wraps a MicroPayTask so that, before charging, an Alipay buyer's coupon can be redeemed
 * automatically and deducted from the amount. Outside practice mode and with a buyer id given, Go
 * queries the buyer's coupons for the order and rejects a coupon already in pay_list. It verifies
 * the coupon when it does not exceed the amount, lowers the wrapped task's mPrice and notifies
 * ActionVerifyCoupon. Any exception in that step is logged and the charge proceeds. The wrapped
 * task then runs, and its data is returned or its message becomes this task's error.
 */
using System;
using Ride.abcp;
using Ride.module.coupon;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.view;
using static Ride.util.CouponUtils;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    public class MicroPayWrapperTask : BaseTask<PayMethod>
    {
        private readonly MicroPayTask mMicroPayTask;
        private Order mOrder;
        private string mBuyerId;
        /// <summary>
        /// Invoked with the redeemed coupon's PayMethod, already marked paid, once verification
        /// succeeds.
        /// </summary>
        public Action<PayMethod> ActionVerifyCoupon;
        
        public MicroPayWrapperTask(Order order, string buyerId, MicroPayTask payTask)
        {
            mMicroPayTask = payTask;
            mBuyerId = buyerId;
            mOrder = order;
        }

        protected override PayMethod Go()
        {
            string aliUserId = mBuyerId;
            string payNo = mOrder.getNo();
            // Read once, before any deduction. The comparison and the subtraction below use this
            // original amount.
            float price = mMicroPayTask.mPrice;
            if (!GlobalSetting.Get().CommonSetting.PracticeMode && !string.IsNullOrEmpty(aliUserId))
            {
                //自动核销一张面额最高的优惠券
                try
                {
                    // The same map is extended for the verify call, so that request also carries
                    // ali_user_id and order_no.
                    var map = Map("ali_user_id", aliUserId).Put("order_no", payNo);
                    QueryCouponListResult result =
                        HttpRequester.PostSync<QueryCouponListResult>(Ride.net.ApiClient.QUERY_COUPON, map);
                    if (!result.IsSucceed())
                    {
                        Error(result.getErrMsg());
                    }
                    if (result.result?.Count > 0)
                    {
                        Voucher bestOne = GetBestOne(result.result, mOrder);
                        PayMethod coupon = PayMethod.newVoucherPaymethod(bestOne, payNo, false);
                        //先查看是否已经扫这张优惠券，在退款等地方需要用
                        bool hasCoupon = false;
                        // A coupon already in pay_list with the same card number throws. The catch
                        // below logs it, redemption is skipped, and the full amount is still
                        // charged.
                        foreach (var pm in mOrder.pay_list)
                        {
                            if (pm.is_coupon && pm.card_no.Equals(bestOne.no))
                            {
                                hasCoupon = true;
                                break;
                            }
                        }

                        if (hasCoupon)
                        {
                            throw new Exception("优惠券已事先扫码：" + coupon.name);
                        }

                        float couponPrice = coupon.price;
                        // Compared after Trim2decimal, so a coupon worth more than the amount is
                        // not redeemed. Example: amount 30 and coupon 10 are verified and leave 20
                        // to charge; amount 8 and coupon 10 skip verification.
                        if (DecimalUtils.Trim2decimal(price) >= DecimalUtils.Trim2decimal(couponPrice)) //优惠券抵扣没超过总价
                        {
                            // total_fee is the order total in fen, not the amount being charged
                            // here.
                            map.Put("no", coupon.card_no).Put("total_fee", DecimalUtils.parse2fen(mOrder.getTotalPrice()))
                                .Put("pay_method", "支付宝支付").Put("trade_no", payNo);
                            var call = HttpRequester.PostSync<VerifyCouponResult>(Ride.net.ApiClient.VERIFY_COUPON_BY_NO_CPT, map);
                            if (call.IsSucceed())
                            {
                                coupon.paid = true;
                                // When the coupon leaves the order fully paid, the pending face
                                // payment is cancelled.
                                if (mOrder.isPayup())
                                {
                                    QtUtils.Get().cancelFacePay();
                                }

                                // The toasts are posted to the UI thread.
                                TaskManager.RunOnUiThread(() =>
                                {
                                    Toast.Success("已为顾客自动核销一张优惠券：" + coupon.name, 2);
                                    QtUtils.Get()
                                        .toast("已核销惠券：" + coupon.name + ",优惠：" + DecimalUtils.Format(coupon.price));
                                });

                                ActionVerifyCoupon?.Invoke(coupon);
                                //针对会员折扣过的金额，优惠券先抵消折扣
                                mMicroPayTask.mPrice = DecimalUtils.Trim(price - couponPrice);
                            }
                            else
                            {
                                throw new Exception(call.getErrMsg());
                            }
                        }
                        //如果刚好没钱掏了，使用优惠券全额抵扣
                        if (Math.Abs(mMicroPayTask.mPrice) == 0)
                        {
                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Warn("自动核销优惠券失败", e);
                }
            }

            TaskResult<PayMethod> result1;
            // Runs the wrapped task with the possibly reduced price.
            if ((result1 = mMicroPayTask.Exec()).IsSucceed)
                return result1.Data;

            Error(result1.ErrMsg);
            return null;
        }

        /// <summary>
        /// Only the wrapped payment can be stopped; the coupon step never checks for release.
        /// </summary>
        public void Release()
        {
            mMicroPayTask.Release();
        }
    }
}
