/*
 * Charges a scanned or face payment code for one order and turns the outcome into a PayMethod. Go
 * validates the input and then picks one route: a local result in practice mode, a bank POS call
 * for one configured shop, a TianQue direct-channel request when that channel is signed and
 * enabled, or the generic offline-pay API. Both network routes retry only when no response
 * arrives. They share mTryCount, are capped by MAX_TRY_COUNT, and hand a still-pending payment to
 * LoopQuery, which runs a QueryMicroPayTask. Release can stop the retry loops and the running
 * query.
 */
using System;
using System.Linq;
using Ride.@global;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.payresult;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using static Ride.util.Utils;

namespace Ride.module.runnable.task.pay
{
    public class MicroPayTask : BaseTask<PayMethod>
    {
        private readonly string mOrderNo;
        /// <summary>
        /// Set by Release. Both retry loops read it only at the top of each pass, so a request
        /// already in flight still completes.
        /// </summary>
        private bool mReleased;
        /// <summary>
        /// Caps attempts that got no response; a received response never counts toward it. With 5,
        /// a dead network costs about five one-second waits, plus request time, before the task
        /// fails with 取消支付.
        /// </summary>
        private int MAX_TRY_COUNT = 5;
        private int mErrorCount = 0;
        /// <summary>
        /// Read only by TianQuePay, to choose the scene field.
        /// </summary>
        private bool mIsFace;
        /// <summary>
        /// Compared against "TQ" to force the TianQue route when that channel is otherwise usable.
        /// </summary>
        private string IsThirdPay;
        /// <summary>
        /// Progress callback taking an attempt index and a message. LoopQuery keeps the numbering
        /// continuous by offsetting the poll task's own index.
        /// </summary>
        private Action<int, string> mActionQuery;


        /**
         * 支付后 查询
         */
        private Action<string> mPayNo;

        /// <summary>
        /// Public and writable: MicroPayWrapperTask lowers it after redeeming a coupon, before Exec
        /// runs.
        /// </summary>
        public float mPrice;
        private string mAuthCode;
        /// <summary>
        /// Current poll task, kept so that Release and a later LoopQuery can stop it.
        /// </summary>
        private QueryMicroPayTask mTaskQuery;
        /// <summary>
        /// Shared by Go and TianQuePay. Go resets it to 0 before either network route starts.
        /// </summary>
        private int mTryCount;

        //使用自定义支付
        public DiyPayChannel mDiyPayChannel;

        public void setListener(Action<int, string> action)
        {
            mActionQuery = action;
        }

        public void setPayNo(Action<string> action)
        {
            mPayNo = action;
        }

        /// <summary>
        /// authCode is trimmed here, so a null code throws in the constructor, before Go runs.
        /// </summary>
        public MicroPayTask(float price, string authCode, string orderNo, bool isFace, DiyPayChannel diyPayChannel = null, string isThirdPay = "")
        {
            mPrice = price;
            IsThirdPay = isThirdPay;
            mAuthCode = authCode.Trim();
            mOrderNo = orderNo;
            mIsFace = isFace;
            mDiyPayChannel = diyPayChannel;
        }

        protected override PayMethod Go()
        {
            string authCode = mAuthCode;
            if (IsEmpty(authCode))
                Error("付款码不能为空");

            if (mPrice <= 0)
                Error("错误的金额:" + DecimalUtils.Format(mPrice));

            // Practice mode sends no request. It only checks the code's format and reports the
            // method derived from the code, with the full price.
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                if (!IsPayAuthCode(authCode))
                    Error("错误的付款码：" + authCode);
                return new PayMethod(GetPayMethodByAuthCode(authCode), mPrice, 0);
            }
            else
            {
                LogHelper.Info($"开始刷码支付,单号{mOrderNo},金额：{mPrice},付款码：{authCode}");

                // The shop id compared here is hard-coded. Only that shop, and only with bank pay
                // allowed, goes to the bank POS path.
                if (ShopConfigUtils.Get().GetShopId().Equals("156143") && GlobalSetting.Get().CashierSetting.IsAllowBankPay)
                {
                    return GotoHmgPay(authCode);
                }
                else
                {
                    var map = Map();
                    mTryCount = 0;
                    // TianQue is usable only when the local flag IS_TQ_PAY is exactly "true",
                    // signing succeeded and an mno exists. Then any one of the four conditions
                    // below routes to TianQuePay; otherwise the generic channel is used.
                    string isTqPay = LocalData.Get("IS_TQ_PAY", "");
                    bool IS_TQ_PAY = isTqPay.Equals("true");

                    string mno = DirectPayChannelUtils.Get().GetMno();
                    bool isTqPayUse = IS_TQ_PAY && DirectPayChannelUtils.Get().GetIsSignSuccess() && !mno.IsEmpty();

                    if (isTqPayUse)
                    {
                        if (Debug.isTianQue)
                        {
                            //如果是天阙版本，不判断是否启用天阙通道
                            return TianQuePay(authCode);
                        }
                        else if (Global.sOfflineMode)
                        {
                            return TianQuePay(authCode);
                        }
                        else if (ShopConfigUtils.Get().IsUseTqPay())
                        {
                            //如果配置启用天阙通道，直接调用天阙
                            return TianQuePay(authCode);
                        }
                        else if (IsThirdPay.NotEmpty() && IsThirdPay.EqualsAnyOne("TQ"))
                        {
                            //使用天阙通道
                            return TianQuePay(authCode);
                        }
                    }

                    // is_combination becomes 1 when the current order already holds any pay_list
                    // entry whose type is 支付.
                    map.Put("is_combination", "0");
                    if (OrderManager.Get().GetOrder().pay_list.Count(pay => pay.type.Equals("支付")) > 0)
                        map.Put("is_combination", "1");//组合支付

                    map.Put("auth_code", authCode);
                    map.Put("no", mOrderNo);
                    // The price is sent as a string trimmed to two decimals.
                    map.Put("price", DecimalUtils.Trim2Str(mPrice, 2));

                    // A custom channel adds its merchant type and id to the request.
                    if (mDiyPayChannel != null)
                    {
                        map.Put("channel_type", mDiyPayChannel.mch_type);
                        map.Put("channel_mch_id", mDiyPayChannel.mch_id);
                    }


                    while (!mReleased && mTryCount < MAX_TRY_COUNT)
                    {
                        MicroPayResult value = null;
                        try
                        {
                            // An exception is logged and leaves value null, so it is retried like
                            // a lost response.
                            value = HttpRequester.PostSync<MicroPayResult>(ApiClient.OFF_LINE_PAY, map, 4);
                        }
                        catch (Exception e)
                        {
                            LogHelper.Warn("发起支付失败，1s后重试：" + mOrderNo, e);
                        }

                        // Only a missing response is retried: it reports progress, waits one
                        // second and counts one attempt.
                        if (value == null)
                        {
                            LogHelper.Info($"刷码支付轮询(网络异常情况),单号{mOrderNo},金额：{mPrice},付款码：{authCode}");
                            mActionQuery?.Invoke(mTryCount, "请不要关闭窗口，检查网络并在该界面等待支付结果");

                            Sleep(1000);
                            mTryCount++;
                        }
                        else
                        {
                            if (value.IsSucceed())
                            {
                                //成功
                            }
                            else
                            {
                                // A pending payment is handed to polling with the server's pay_no,
                                // and the caller receives that pay_no first through mPayNo.
                                if (value.NeedQuery())
                                {
                                    mPayNo?.Invoke(value.pay_no);

                                    mActionQuery?.Invoke(mTryCount, "用户正在支付...");
                                    return LoopQuery(value.pay_no);
                                }
                                else if (!value.IsSucceed())
                                {
                                    // A failure without errmsg gets a generic message. The text is
                                    // logged and recorded in OpDetailUtils before Error.
                                    var err = value.errmsg;
                                    if (IsEmpty(err))
                                        err = "支付失败,未知的异常";
                                    string text = $"刷码支付失败：{err},单号{mOrderNo},金额：{mPrice},付款码：{authCode}";
                                    LogHelper.Info(text);
                                    OpDetailUtils.Get().put("移动支付结果查询", text);
                                    Error(err);
                                }
                            }

                            // On success, name, pay_no and first_no come from the server, while
                            // auth_code and order_no are the local values.
                            var result = new PayMethod()
                            {
                                auth_code = authCode,
                                order_no = mOrderNo,
                                name = value.pay_method,
                                pay_no = value.pay_no,
                                first_no = value.first_no,
                                paid = true
                            };

                            var feeInfo = value.fee_info;
                            // fee and fee_back_price both take the parsed fee_info.fee.
                            if (feeInfo != null)
                                result.fee = result.fee_back_price = DecimalUtils.Parse(feeInfo.fee);

                            // The server price is used only when present, trimmed to two decimals;
                            // otherwise price is not set here.
                            if (!string.IsNullOrEmpty(value.price))
                                result.price = DecimalUtils.Trim(value.price, 2);

                            LogHelper.Info($"刷码支付成功{result.name}，单号{mOrderNo}，金额：{mPrice} ，付款码：{authCode}");
                            return result;
                        }
                    }
                    // Reached only when released or after MAX_TRY_COUNT empty responses. Any poll
                    // task is released before failing.
                    mTaskQuery?.Release();
                    LogHelper.Info($"刷码支付取消,单号{mOrderNo},金额：{mPrice},付款码：{authCode}");
                    Error("取消支付");
                    return null;
                }
            }
        }


        /// <summary>
        /// 天阙通道
        /// </summary>
        /// <param name="authCode"></param>
        private PayMethod TianQuePay(string authCode)
        {
            var map = Map();
            map.Put("mno", DirectPayChannelUtils.Get().GetMno());//商户mno号
            // A new pay number is generated on each call. It becomes the pay_no of the result and
            // the key that LoopQuery polls with.
            var orderNum = GetPayNoUtile.GetPayNo();//订单号
            map.Put("orderNo", orderNum);
            map.Put("payCode", authCode);
            map.Put("amt", mPrice.Format());
            var storeId = DirectPayChannelUtils.Get().storeId;//门店号
            if (storeId.NotEmpty())
                map.Put("storeId", storeId);

            string scene = mIsFace ? "3" : "1";//1条码收款 3刷脸收款
            map.Put("scene", scene);

            map.Put("trmIp", NetInfo.GetLocalIPAddress()); //终端ip地址


            // Continues the count left by Go. Only null responses are retried, with a one-second
            // wait each.
            while (!mReleased && mTryCount < MAX_TRY_COUNT)
            {
                GetPayResult value;
                try
                {
                    value = RequesterPostUtils.PostSync<GetPayResult>(ApiClient.TIANQUE_REVERSE_SCAN, map);
                }
                catch (Exception e)
                {
                    // Unlike the generic route, an exception is not retried. It is logged and
                    // rethrown with only its message, which ends the task.
                    LogHelper.Warn("天阙发起支付失败，1ms后重试：" + mOrderNo, e);
                    throw new Exception(e.Message);
                }

                if (value == null)
                {
                    LogHelper.Info($"刷码支付轮询(网络异常情况)，单号{mOrderNo}，金额：{mPrice} ，付款码：{authCode}");
                    mActionQuery?.Invoke(mTryCount, "请不要关闭窗口，检查网络并在该界面等待支付结果");

                    Sleep(1000);
                    mTryCount++;
                }
                else
                {
                    var tran = value.respData?.tranSts;
                    // A missing respData or biz code counts as a biz code other than "0000".
                    var bizCode = "0000".Equals(value.respData?.bizCode);
                    switch (tran)
                    {
                        // A tranSts of SUCCESS whose bizCode is not 0000 fails this guard and
                        // falls to default, so it is reported as a failure.
                        case "SUCCESS" when bizCode:
                            break;

                        // PAYING waits one second, then polls by the generated number with the
                        // TianQue flag set.
                        case "PAYING":
                            mActionQuery?.Invoke(mTryCount, "用户正在支付...");
                            Sleep(1000);
                            return LoopQuery(orderNum, true);
                        default:
                            var err = value.respData?.bizMsg;
                            if (IsEmpty(err))
                                err = "支付失败，取消支付";
                            string text = $"刷码支付失败：{err},单号{mOrderNo},金额：{mPrice},付款码：{authCode}";
                            LogHelper.Info(text);
                            OpDetailUtils.Get().put("移动支付结果查询", text);
                            Error(err);
                            break;
                    }

                    // TianQue results report no fee: fee and fee_back_price are 0, direct_payment
                    // is 1, and price is the local amount trimmed to two decimals rather than a
                    // server value.
                    var result = new PayMethod()
                    {
                        auth_code = authCode,
                        order_no = mOrderNo,
                        price = DecimalUtils.Trim(mPrice.Format(), 2),
                        third_no = value.respData.refundNo,
                        pay_no = orderNum,
                        transaction_id = value.respData.transactionId,
                        paid = true,
                        fee = 0,
                        direct_payment = 1,
                        fee_back_price = 0
                    };


                    var payType = value.respData.payType;//付款方式 (01:支付宝 02:微信 03:银联)
                    // Codes 01 to 04 map to named methods; any other or missing value falls back
                    // to 移动支付.
                    result.name = payType switch
                    {
                        "01" => "支付宝支付",
                        "02" => "微信支付",
                        "03" => "银联支付",
                        "04" => "数字人民币支付",
                        _ => "移动支付"
                    };

                    LogHelper.Info($"刷码支付成功{result.name},单号{mOrderNo},金额：{mPrice},付款码：{authCode}");
                    return result;
                }
            }

            // Same cancel path as Go: released, or MAX_TRY_COUNT null responses.
            mTaskQuery?.Release();
            LogHelper.Info($"刷码支付取消,单号{mOrderNo},金额：{mPrice},付款码：{authCode}");
            Error("取消支付");
            return null;
        }


        private PayMethod LoopQuery(string payNo, bool isTianQue = false)
        {
            // Any earlier poll task is released first, so only one runs at a time.
            mTaskQuery?.Release();
            mTaskQuery = new QueryMicroPayTask(payNo, mPrice, isTianQue);
            mTaskQuery.setListener((i, s) =>
            {
                // Offsets the poll index past the submit attempts. With mTryCount 2, the poll's
                // index 0 is reported as 3.
                mActionQuery?.Invoke(i + mTryCount + 1, s);
            });
            var result = mTaskQuery.Exec();
            // A failed poll fails this task with the poll's message. On success, the returned
            // PayMethod gets this task's auth code and order number.
            if (!result.IsSucceed)
                Error(result.ErrMsg);

            var pay = result.Data;
            pay.auth_code = mAuthCode;
            pay.order_no = mOrderNo;

            return pay;
        }

        /// <summary>
        /// Stops both retry loops at their next check, and stops the active poll task.
        /// </summary>
        public void Release()
        {
            mReleased = true;
            mTaskQuery?.Release();
        }

        /// <summary>
        /// 好买购支付
        /// </summary>
        /// <returns></returns>
        private PayMethod GotoHmgPay(string code)
        {
            // The bank POS call receives the formatted price and the raw code. Success is judged
            // only by a non-empty pay_no on its result.
            var hmgResult = hardware.bankpos.hmg.HmgPos.GotoPay(mPrice.Format(), code);

            if (hmgResult.pay_no.NotEmpty())
            {
                // The POS result object itself is updated and returned, with its name, price and
                // paid flag overwritten locally.
                var result = hmgResult;
                result.auth_code = code;
                result.order_no = mOrderNo;
                result.name = "好买购支付";
                if (!string.IsNullOrEmpty(mPrice.Format()))
                    result.price = DecimalUtils.Trim(mPrice.Format(), 2);
                result.paid = true;

                LogHelper.Info($"好买购支付支付成功{result.name},单号{mOrderNo},金额：{mPrice},付款码：{code}");
                return result;
            }
            else
            {
                Error("好买购支付异常");
                return null;
            }
        }
    }
}
