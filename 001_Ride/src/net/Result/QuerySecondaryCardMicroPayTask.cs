/*
 * Polls the count-card purchase query for one pay number until success, a failure status, release
 * or 100 attempts. Network failures and waiting statuses each push a hint to the optional listener
 * and pause three seconds. Because of this, up to about 300 seconds of sleep can pass before the
 * cancel path runs. The result is returned unchanged once the server no longer asks for another
 * query and reports no failure.
 */
using Ride.module.runnable.task;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using System;

namespace Ride.net.result
{
    public class QuerySecondaryCardMicroPayTask : BaseTask<BuySecondaryCardResult>
    {
        private String mNo;
        private readonly int MAX_TRY_COUNT = 100; // 最多请求100次
        private bool mReleased = false; // 确定释放线程
        private Action<String> mActionQuery;

        public void setListener(Action<String> action)
        {
            this.mActionQuery = action;
        }
        public QuerySecondaryCardMicroPayTask(String no)
        {
            this.mNo = no;
        }

        protected override BuySecondaryCardResult Go()
        {
            String no = mNo;
            if (IsEmpty(no))
                Error("支付单号不能为空");

            LogHelper.Info("开始查单，支付单号" + no);
            ParamsMap p = Map();
            // This query also uses the key no.
            p.Put("no", no);
            int i = 0;
            // The release flag is read only before each request, so a pending request and its
            // sleep still complete after Release.
            while (!mReleased && i < MAX_TRY_COUNT)
            {
                var result = HttpRequester.PostSync<BuySecondaryCardResult>(ApiClient.BUY_COUNT_CARD_QUERY, p, 10);
                //查单请求异常，显示网络不稳定等提示信息
                if (result == null)
                {
                    String hint = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                    LogHelper.Info("刷码支付查单(网络异常情况)，单号" + no);
                    mActionQuery?.Invoke(hint);
                    Sleep(3000);
                    i++;
                    continue;
                }
                // An empty success branch; execution continues to the success log and return.
                if (result.IsSucceed())
                {
                }
                else
                {
                   if (result.NeedQuery())
                    {
                        // 1 .等待付款
                        String hint = IsEmpty(result.errmsg) ? "用户正在支付..." : result.errmsg;
                        mActionQuery?.Invoke(hint);
                        Sleep(3000);
                        i++;
                        continue;
                    }
                    else if (!result.IsSucceed())
                    {
                        // 2 .查单出错了
                        String failMsg = result.errmsg;
                        if (IsEmpty(failMsg))
                            failMsg = "支付失败，未知的异常";
                        LogHelper.Info("查单失败：" + failMsg + "，支付单号" + no);
                        // Reports the server message, or a generic one when it is empty.
                        Error(failMsg);
                    }
                }
                LogHelper.Info("会员购买次卡刷码查单成功：" + no + " ");
                return result;
            }
            LogHelper.Info("刷码查单取消，单号" + no);
            // Shared exit for release and for running out of attempts.
            Error("取消查单");
            return null;
        }

        public void Release()
        {
            this.mReleased = true;
        }
    }
}
