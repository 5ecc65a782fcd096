/*
 * Background task that polls the recharge payment query for one pay number. It stops when the
 * server reports success or failure, when the caller releases it, or after 100 attempts. Each
 * network failure or waiting status sends a hint through the optional listener, then sleeps three
 * seconds before retrying. Release only sets a flag that the loop reads before each request.
 */
using Ride.module.runnable.task;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using System;

namespace Ride.net.result
{
    /// <summary>
    /// 微信、支付宝刷码支付单 查单
    /// </summary>
    public class QueryRechargeOrderMicroPayTask : BaseTask<MemberRechargeResult>
    {
        private String mNo;

        private readonly int MAX_TRY_COUNT = 100;//最多请求100次

        /// <summary>
        /// 确定释放线程
        /// </summary>
        private bool mReleased = false;

        private Action<String> mActionQuery;

        public void setListener(Action<String> action)
        {
            this.mActionQuery = action;
        }
        public QueryRechargeOrderMicroPayTask(String no)
        {
            this.mNo = no;
        }

        protected override MemberRechargeResult Go()
        {
            String no = mNo;
            if (IsEmpty(no))
                Error("支付单号不能为空");

            LogHelper.Info("开始查单，支付单号" + no);
            ParamsMap p = Map();
            // The recharge query takes the number under the key no.
            p.Put("no", no);

            int i = 0;
            // mReleased is checked only here, so Release takes effect after the current request
            // and sleep finish.
            while (!mReleased && i < MAX_TRY_COUNT)
            {
                var result = HttpRequester.PostSync<MemberRechargeResult>(ApiClient.RECHARGE_PAY_QUERY, p, 10);
                //查单请求异常，显示网络不稳定等提示信息
                if (result == null)
                {
                    String hint = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                    LogHelper.Info("刷码支付查单(网络异常情况)，单号" + no);
                    mActionQuery?.Invoke(hint);
                    // Three seconds per retry; across 100 attempts the sleeps alone come to 300
                    // seconds.
                    Sleep(3000);
                    i++;
                    continue;
                }


               
                // The success branch is empty, so control falls through to the log and return
                // below.
                if (result.IsSucceed())
                {
                    //购买成功状态
                   
                }
                else
                {
                   if (result.NeedQuery())
                    {
                        //1.等待付款
                        String hint = IsEmpty(result.errmsg) ? "用户正在支付..." : result.errmsg;
                        mActionQuery?.Invoke(hint);
                        Sleep(3000);
                        i++;
                        continue;
                    }
                     else if (!result.IsSucceed())
                    {
                        //2.查单出错了
                        String failMsg = result.errmsg;
                        if (IsEmpty(failMsg))
                            failMsg = "支付失败，未知的异常";
                        LogHelper.Info("查单失败：" + failMsg + "，支付单号" + no);
                        Error(failMsg);
                    }
                }
                LogHelper.Info("会员充值刷码查单成功：" + no + " ");
                return result;
            }

            LogHelper.Info("刷码查单取消，单号" + no);
            // Reached after release or the hundredth attempt; both cases report the same cancel
            // message.
            Error("取消查单");
            return null;
        }

        public void Release()
        {
            this.mReleased = true;
        }
    }
}
