/*
 * Pays for a membership upgrade with a scanned code, then waits for the final outcome through a
 * QueryUpgradeVipOrderMicroPayTask. Go submits vip_no, the order number, price, remark and code to
 * OPEN_PLUSVIP_MICROPAY. It retries only when no response arrives, up to MAX_TRY_COUNT times with
 * three-second waits. An accepted submit is not final: after a two-second pause, LoopQuery polls
 * with the number the server returned.
 */
using System;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    public class UpgradeVipMicroPayTask : BaseTask<UpgradeVipResult>
    {
        private const int MAX_TRY_COUNT = 100;
        private readonly string _mCardNo;
        private bool mReleased;
        private Action<string> mActionQuery;
        private decimal mPrice;
        private string mAuthCode;
        private QueryUpgradeVipOrderMicroPayTask mTaskQuery;
        private string mRemark;
        private string mOrderNo;

        public void setListener(Action<string> action)
        {
            mActionQuery = action;
        }

        public UpgradeVipMicroPayTask(decimal price, string authCode, string cardNo, string no, string remark = "")
        {
            mPrice = price;
            mAuthCode = authCode.Trim();
            _mCardNo = cardNo;
            mRemark = remark;
            mOrderNo = no;
        }

        protected override UpgradeVipResult Go()
        {
            if (IsEmpty(mAuthCode))
                Error("付款码不能为空");

            if (mPrice <= 0m)
                Error("错误的金额:" + DecimalUtils.Format(mPrice.ToString("F")));


            string cardNo = _mCardNo;
            LogHelper.Info($"开始会员升级刷码支付，会员号{cardNo}，金额：{mPrice} ，付款码：{mAuthCode}");

            // payType is fixed to 刷码支付; remark defaults to an empty string.
            ParamsMap map = Map("vip_no", cardNo);
            map.Put("no", mOrderNo);
            map.Put("price", mPrice.ToString("F"));
            map.Put("payType", "刷码支付");
            map.Put("remark", mRemark);
            map.Put("auth_code", mAuthCode);

            int i = 0;
            while (!mReleased && i < MAX_TRY_COUNT)
            {
                var value = HttpRequester.PostSync<UpgradeVipResult>(ApiClient.OPEN_PLUSVIP_MICROPAY, map);
                // Only a null response counts toward MAX_TRY_COUNT. With 100, a lost network can
                // keep the task waiting through about 300 seconds of sleeps plus request time.
                if (value == null)
                {
                    string msg = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                    string tip = "网络异常情况";
                    LogHelper.Info($"刷码支付轮询({tip})，单号{cardNo}，金额：{mPrice} ，付款码：{mAuthCode}");
                    mActionQuery?.Invoke(msg);
                    Sleep(3000);
                    i++;
                }
                else
                {
                    // A succeeded submit means accepted, not paid. Polling uses value.result.no
                    // from the response rather than mOrderNo.
                    if (value.IsSucceed())
                    {
                        string s = IsEmpty(value.errmsg) ? "用户正在支付..." : value.errmsg;
                        mActionQuery?.Invoke(s);
                        Sleep(2000);
                        return LoopQuery(value.result.no);
                    }
                    else if (!value.IsSucceed())
                    {
                        var err = value.errmsg;
                        if (IsEmpty(err))
                            err = "支付失败，未知的异常";
                        LogHelper.Info($"刷码支付失败：{err}，单号{cardNo}，金额：{mPrice} ，付款码：{mAuthCode}");
                        Error(err);
                    }

                    LogHelper.Info("会员升级刷码支付单成功：" + value.result.no + " ");
                    return value;
                }
            }

            // Reached only when released or after MAX_TRY_COUNT null responses.
            LogHelper.Info($"刷码支付取消，单号{cardNo}，金额：{mPrice} ，付款码：{mAuthCode}");
            Error("取消支付");
            return null;
        }


        /// <summary>
        /// Replaces any earlier poll task; Release on this class also stops the running poll.
        /// </summary>
        private UpgradeVipResult LoopQuery(string payNo)
        {
            mTaskQuery?.Release();
            mTaskQuery = new QueryUpgradeVipOrderMicroPayTask(payNo);
            TaskResult<UpgradeVipResult> exec = mTaskQuery.Exec();
            // A failed poll fails this task with the poll's message; otherwise the poll's data is
            // returned unchanged.
            if (!exec.IsSucceed)
            {
                Error(exec.ErrMsg);
            }

            return exec.Data;
        }

        /// <summary>
        /// mReleased is read only at the top of the submit loop, so once LoopQuery runs, stopping
        /// depends on releasing mTaskQuery.
        /// </summary>
        public void Release()
        {
            mReleased = true;
            mTaskQuery?.Release();
        }
    }
}
