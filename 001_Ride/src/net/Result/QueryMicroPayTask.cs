/*
 * Polls a payment's status by pay number, returns the paid PayMethod and reports failures through
 * Error. When built with isTianQue and the direct channel is signed, it queries that channel's
 * endpoint; otherwise it queries the offline endpoint. Pending or unreachable results invoke the
 * listener with the attempt index and a message, then sleep and retry. Both loops share queryCount
 * and stop once Release sets mReleased or MAX_TRY_COUNT attempts are used, after which
 * cancellation is reported.
 */
using System;
using Ride.module.order.model;
using Ride.module.runnable.task;
using Ride.util;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.payresult;

namespace Ride.net.result
{
    public class QueryMicroPayTask : BaseTask<PayMethod>
    {
        /// <summary>
        /// This caps attempts across both loops combined, since they share one counter. For
        /// example, 100 offline pending polls at 1000 ms each sleep about 100 seconds plus request
        /// time.
        /// </summary>
        private int MAX_TRY_COUNT = 100;

        private string mPayNo;

        private string mPayPrice;


        private const int MAX_FOR_COUNT = 80;

        private bool mReleased;

        private bool mIsRequest = true;

        private bool mIsTianQue = false;

        private MicroPayResultV2 mResult;
        /// <summary>
        /// This listener is optional. It receives the zero-based attempt index, taken before the
        /// increment, and a user-facing message.
        /// </summary>
        private Action<int,string> mActionQuery;

        public void setListener(Action<int,string> action)
        {
            mActionQuery=action;
        }

        public QueryMicroPayTask(string payNo,float price=0, bool isTianQue = false)
        {
            this.mIsTianQue = isTianQue;
            this.mPayNo = payNo;
            // The price is formatted once here and used only for the TianQue result; the offline
            // path takes its price from the reply.
            this.mPayPrice = DecimalUtils.Format(price);
        }


        protected override PayMethod Go()
        {
            string payNo = mPayNo;
            // An empty pay number is reported through Error before any request is sent.
            if(IsEmpty(payNo)) Error("支付单号不能为空", "1");
            LogHelper.Info("开始查单，支付单号" + payNo);
            ParamsMap map = Map();

            int queryCount = 0;

            // Both the flag and a signed channel are required. Otherwise the offline query below
            // runs even when isTianQue is true.
            if (mIsTianQue && DirectPayChannelUtils.Get().GetIsSignSuccess())
            {
                map.Put("mno", DirectPayChannelUtils.Get().GetMno());
                map.Put("orderNo", payNo);

                var storeId = DirectPayChannelUtils.Get().storeId;
                if (storeId.NotEmpty())
                    map.Put("storeId", storeId);

                while (!mReleased && queryCount < this.MAX_TRY_COUNT)
                {
                    GetQueryPayResult result = null;
                    try
                    {
                        result = RequesterPostUtils.PostSync<GetQueryPayResult>(ApiClient.TIANQUE_ORDER_QUERY_PAY, map, false);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Warn("天阙查单异常，继续查单：" + payNo, e);
                    }
                    // A null result covers both a thrown request and an empty reply. Each counts
                    // as an attempt and waits 2000 ms.
                    if (result == null)
                    {
                        const string text = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                        LogHelper.Info("天阙刷码支付查单(网络异常情况)，单号" + payNo);
                        mActionQuery?.Invoke(queryCount, text);

                        Sleep(2000);
                        queryCount++;
                        continue;
                    }
                    // respData may be null here, which gives a null tranSts and a false flag.
                    var tranSts = result.respData?.tranSts;
                    var falg = "0000".Equals(result.respData?.bizCode);

                    if ("PAYING".Equals(tranSts))
                    {
                        mActionQuery?.Invoke(queryCount, "请不要关闭窗口，用户正在支付中...");

                        // Pending polls start fast and then slow down. Attempts 0 to 5 wait 800 ms
                        // and later ones 1200 ms, so 100 pending polls would sleep 6×0.8 + 94×1.2
                        // = 117.6 s.
                        Sleep(queryCount < 6 ? 800 : 1200);
                        queryCount++;
                        continue;
                    }

                    // Success needs both tranSts "SUCCESS" and bizCode "0000". For example,
                    // SUCCESS with bizCode "0001" takes the failure branch with the generic cancel
                    // message.
                    if (!"SUCCESS".Equals(tranSts) || !falg)
                    {
                        var errMsg = "";


                        if (IsEmpty(errMsg)) errMsg = "支付失败，取消支付";
                        LogHelper.Info("天阙查单失败：" + errMsg + "，订单号" + payNo);
                        OpDetailUtils.Get().put("移动支付结果查询", "天阙查单失败：" + errMsg + "，订单号" + payNo);
                        Error(errMsg, "1");
                    }

                    string wm;
                    string payType = result.respData.payType;
                    // This maps the channel's pay type code to a display name. An unknown or null
                    // code gets the generic mobile-payment name.
                    switch (payType)
                    {
                        case "01":
                            wm = "支付宝支付";
                            break;
                        case "02":
                            wm = "微信支付";
                            break;
                        case "03":
                            wm = "银联支付";
                            break;
                        case "04":
                            wm = "数字人民币支付";
                            break;

                        default:
                            {
                                wm = "移动支付";
                                break;
                            }
                    }

                    // On this path fee and fee_back_price are fixed at 0 and direct_payment is 1.
                    // third_no takes the reply's refundNo.
                    PayMethod payMethod = new PayMethod()
                    {
                        price = DecimalUtils.Trim(mPayPrice, 2),
                        name = wm,
                        paid = true,
                        third_no = result.respData.refundNo,
                        pay_no = payNo,
                        transaction_id = result.respData.transactionId,
                        fee = 0,
                        direct_payment = 1,
                        fee_back_price = 0
                    };
                    LogHelper.Info($"天阙刷码查单成功{payMethod.name}，单号{payNo}，金额：{payMethod.price}");
                    return payMethod;

                }
            }

            // The TianQue branch gets here only after its loop ends by release or exhausted
            // attempts. Because mReleased and queryCount carry over, the loop below then runs zero
            // times and cancellation is reported.
            map.Put("pay_no", payNo);

            while (!mReleased && queryCount < this.MAX_TRY_COUNT)
            {
                MicroPayResult result = null;
                try
                {
                    result = HttpRequester.PostSync<MicroPayResult>(ApiClient.OFF_LINE_QUERY, map, 10);
                }
                catch (Exception e)
                {
                    LogHelper.Warn("查单异常，继续查单：" + payNo, e);
                }
                if (result == null)
                {
                    string text = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                    LogHelper.Info("刷码支付查单(网络异常情况),单号" + payNo);
                    mActionQuery?.Invoke(queryCount, text);

                    Sleep(2000);
                    queryCount++;
                    continue;
                }

                // A succeeded result needs no action here; it falls through to build the PayMethod
                // below.
                if (result.IsSucceed())
                {

                }
                else if (result.NeedQuery())
                {
                    mActionQuery?.Invoke(queryCount, "请不要关闭窗口,用户正在支付中...");
                    // A pending offline result waits 1000 ms per attempt.
                    Sleep(1000);
                    queryCount++;
                    continue;
                }
                else
                {
                    if (!result.IsSucceed())
                    {
                        string errMsg = result.errmsg;
                        // This falls back to a generic unknown-error message when the reply has no
                        // errmsg.
                        if (IsEmpty(errMsg)) errMsg = "支付失败，未知的异常";
                        LogHelper.Info("查单失败：" + errMsg + ",支付单号" + payNo);
                        OpDetailUtils.Get().put("移动支付结果查询", "查单失败：" + errMsg + ",支付单号" + payNo);
                        Error(errMsg, "1");
                    }
                }

                PayMethod payMethod = new PayMethod()
                {
                    name = result.pay_method,
                    pay_no = result.pay_no,
                    first_no = result.first_no
                };

                FeeInfo info = result.fee_info;
                // Without fee_info, fee and fee_back_price keep their defaults. With it, both get
                // the same parsed fee.
                if (info != null)
                    payMethod.fee = payMethod.fee_back_price = DecimalUtils.Parse(info.fee);
                // An empty reply price leaves payMethod.price at its default instead of trimming
                // it.
                if (!string.IsNullOrEmpty(result.price))
                    payMethod.price = DecimalUtils.Trim(result.price, 2);
                payMethod.paid = true;
                LogHelper.Info($"刷码查单成功{payMethod.name},单号{payNo},金额：{payMethod.price} ");
                return payMethod;
            }

            // This is reached only after release or MAX_TRY_COUNT attempts. The null return
            // follows the Error report.
            LogHelper.Info("刷码查单取消，单号" + payNo);
            Error("取消查单", "1");


            return null;
        }



        /// <summary>
        /// Polling stops at the next loop check; a request or sleep already in progress still
        /// finishes first.
        /// </summary>
        public void Release()
        {
            mReleased = true;
        }
    }
}
