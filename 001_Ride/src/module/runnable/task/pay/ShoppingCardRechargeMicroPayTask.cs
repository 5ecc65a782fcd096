/*
 * Charges a shopping card top-up through the recharge API and, when the payment is still pending,
 * polls its status until it settles. One counter, i, is shared by the submit loop and the polling
 * loop, so MAX_TRY_COUNT bounds all requests together. Release stops both loops at their next
 * check.
 */
using System;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.net;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    public class ShoppingCardRechargeMicroPayTask : BaseTask<ShoppingCardRechargeResult>
    {
        private const int MAX_TRY_COUNT = 100;
        private readonly string _mCardNo;
        private bool mReleased;
        private Action<string> mActionQuery;
        /// <summary>
        /// Amounts here are decimal and are sent in fixed-point format through ToString("F").
        /// </summary>
        private decimal mPrice;
        private decimal _mGiftPrice;
        private string mAuthCode;
        private QueryRechargeOrderMicroPayTask mTaskQuery;
        private string _payMethod;

        public void setListener(Action<string> action)
        {
            mActionQuery = action;
        }

        public ShoppingCardRechargeMicroPayTask(decimal price, decimal giftPrice, string payMethod, string authCode,
            string cardNo)
        {
            mPrice = price;
            _mGiftPrice = giftPrice;
            mAuthCode = authCode.Trim();
            _payMethod = payMethod;
            _mCardNo = cardNo;
        }

        protected override ShoppingCardRechargeResult Go()
        {
            string authCode = mAuthCode;
            string cardNo = _mCardNo;
            if (IsEmpty(authCode))
                Error("付款码不能为空");
            string payMethod = _payMethod;
            if (IsEmpty(payMethod))
                Error("错误的支付方式");

            decimal price = mPrice;
            if (price <= 0m)
                Error("错误的金额:" + DecimalUtils.Format(price.ToString("F")));
            if (payMethod.Equals("刷码支付") && IsEmpty(authCode))
            {
                Error("付款码不能为空");
            }

            // The gift amount may be zero but not negative.
            if (price <= 0m || _mGiftPrice < 0m)
                Error("错误的金额");

            ParamsMap paramsMap = new ParamsMap();
            // auth_code is added only when it is non-empty.
            if (!IsEmpty(authCode))
            {
                paramsMap.Put("auth_code", authCode);
            }

            paramsMap.Put("handsel_price", _mGiftPrice.ToString("F"));
            paramsMap.Put("card_no", cardNo);
            paramsMap.Put("pay_method", payMethod);
            paramsMap.Put("price", price.ToString("F"));
            int i = 0;

            // Submits until a response arrives, waiting three seconds after each missing response.
            // A received response leaves the loop through a return or an error.
            while (!mReleased && i < MAX_TRY_COUNT)
            {
                var value = HttpRequester.PostSync<ShoppingCardRechargeResult>(ApiClient.SHOPPING_CARD_RECHARGE,
                    paramsMap);
                i++;
                if (value == null)
                {
                    string msg = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                    string tip = "网络异常情况";
                    LogHelper.Info($"刷码支付轮询({tip})，单号{cardNo}，金额：{price} ，付款码：{authCode}");
                    mActionQuery?.Invoke(msg);
                    Sleep(3000);
                }
                else
                {
                    if (value.NeedQuery())
                    {
                        //轮询
                        string queryNo = value.result.cz_query_no;
                        while (true)
                        {
                            // Continues the shared counter. After three submit attempts, polling
                            // starts at i 4 and fails with 取消查询 once i passes 100.
                            i++;
                            if (mReleased || i > MAX_TRY_COUNT)
                            {
                                Error("取消查询");
                            }

                            // The progress text comes from the submit response and stays the same
                            // on every pass.
                            string s = IsEmpty(value.errmsg) ? "用户正在支付..." : value.errmsg;
                            mActionQuery?.Invoke(s);
                            Sleep(3000);
                            var result = HttpRequester.PostSync<ShoppingCardRechargeResult>(
                                ApiClient.QUERY_SHOPPING_CARD_RECHARGE, Map("biz_no", queryNo));
                            // Missing or still-pending answers keep polling. A success replaces
                            // value, so the final query result is what Go returns.
                            if (result == null || result.NeedQuery())
                                continue;
                            if (result.IsSucceed())
                            {
                                value = result;
                                break;
                            }
                            else
                            {
                                Error(result.getErrMsg());
                            }
                        }
                    }
                    else if (!value.IsSucceed())
                    {
                        // A non-pending failure without errmsg gets a generic message.
                        var err = value.errmsg;
                        if (IsEmpty(err))
                            err = "支付失败，未知的异常";
                        LogHelper.Info($"刷码支付失败：{err}，单号{cardNo}，金额：{price} ，付款码：{authCode}");
                        Error(err);
                    }

                    LogHelper.Info("购物卡充值刷码支付单成功");
                    // Reached with either the immediate success response or the successful poll
                    // result.
                    return value;
                }
            }


            LogHelper.Info($"刷码支付取消，单号{cardNo}，金额：{price} ，付款码：{authCode}");
            Error("取消支付");
            return null;
        }

        private ShoppingCardRechargeResult onResult(ShoppingCardRechargeResult result)
        {
            ShoppingCardRechargeResult value = HttpRequester.PostSync<ShoppingCardRechargeResult>(
                ApiClient.QUERY_SHOPPING_CARD_RECHARGE, Map("biz_no", result.result.cz_query_no));
            return onResult(value);
        }

        public void Release()
        {
            mReleased = true;
        }
    }
}
