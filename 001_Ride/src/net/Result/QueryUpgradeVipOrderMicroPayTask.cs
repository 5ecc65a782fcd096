/*
 * Holds two things. The first is a polling task for the member-upgrade payment query: it sends
 * pay_no every three seconds for up to 100 attempts and stops on success, on a failure status, or
 * on release. The second is a set of plain response models for recharge history, recharge items
 * and refunds, which the task does not use.
 */
using Ride.module.member.model;
using Ride.module.runnable.task;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using System;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class QueryUpgradeVipOrderMicroPayTask : BaseTask<UpgradeVipResult>
    {
        private String mNo;
        private readonly int MAX_TRY_COUNT = 100; // 最多请求100次
        private bool mReleased = false; // 确定释放线程
        private Action<String> mActionQuery;

        public void setListener(Action<String> action)
        {
            this.mActionQuery = action;
        }
        public QueryUpgradeVipOrderMicroPayTask(String no)
        {
            this.mNo = no;
        }

        protected override UpgradeVipResult Go()
        {
            String no = mNo;
            if (IsEmpty(no))
                Error("支付单号不能为空");

            LogHelper.Info("开始查单，支付单号" + no);
            ParamsMap p = Map();
            // Unlike the recharge and count-card tasks, this query sends the number under pay_no.
            p.Put("pay_no", no);

            int i = 0;
            // Release is honored only when this condition is next checked, after any running
            // request and sleep.
            while (!mReleased && i < MAX_TRY_COUNT)
            {
                var result = HttpRequester.PostSync<UpgradeVipResult>(ApiClient.OFF_LINE_QUERY, p, 10);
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
                // Success does nothing here and falls through to the return below.
                if (result.IsSucceed())
                {
                }
                else
                {
                    if (result.NeedQuery())
                    {
                        // 1 .等待付款
                        String hint = IsEmpty(result.errmsg) ? "用户正在支付..." : result.errmsg;
                        // The listener is optional; with none set, the hint is dropped and polling
                        // continues.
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
                        Error(failMsg);
                    }
                }
                LogHelper.Info("会员升级刷码查单成功：" + no + " ");
                return result;
            }

            LogHelper.Info("刷码查单取消，单号" + no);
            // Release and the 100-attempt limit both end here with the same cancel message.
            Error("取消查单");
            return null;
        }

        public void Release()
        {
            this.mReleased = true;
        }
    }

    public class RechargeHistoryResult : Ride.net.Result.BaseResult 
    {
        public List<RechargeHistory> result { get; set; }
    }

    public class RechargeHistory
    {
        public string no { get; set; }
        public string pay_method { get; set; }
        public string price { get; set; }
        public string original_price { get; set; }
        public string create_time { get; set; }
    }

    /// <summary>
    /// Items sit two levels down, as result.data.
    /// </summary>
    public class RechargeItemListResult : Ride.net.Result.BaseResult
    {
        public Data result { get; set; }
    }
    public class Data
    {
        public List<RechargeItem> data { get; set; }
    }
    public class RechargeItem
    {
        public string create_time { get; set; }
        public string id { get; set; }
        public string original_price { get; set; }
        public string price { get; set; }
        public string rule_coupon { get; set; }
        public string rule_end_time { get; set; }
        public string rule_name { get; set; }
        public string rule_remark { get; set; }
        public string rule_start_time { get; set; }
        public string shop_id { get; set; }
        /// <summary>
        /// Built on each read; price "100" and original_price "110" give "充值:\n100\n实得:\n110".
        /// </summary>
        public string UIShowRechargeRule => "充值:\n" + price + "\n实得:\n" + original_price;
    }
    public class RefundResult : Ride.net.Result.BaseResult
    {
        public string refund_no { get; set; }
        public Result result { get; set; }
    }
    /// <summary>
    /// Namespace-level Result, separate from the nested Result inside
    /// MultiBarcodeProRelationListResult.
    /// </summary>
    public class Result
    {
        public string no { get; set; }
        public Ride.module.member.model.Member vip { get; set; }
        public string update_bonus { get; set; }
    }
    /// <summary>
    /// Holds refund numbers and does not inherit BaseResult.
    /// </summary>
    public class TQResult
    {
        public string no { get; set; }
        public string refund_no { get; set; }
        public string refund_order_no { get; set; }
    }
}
