/*
 * Recharges a member card with a scanned payment code. Go checks the code and amount and posts the
 * recharge request; while the payer has not yet confirmed, it hands the server's order number to a
 * QueryRechargeOrderMicroPayTask that polls for the outcome. Network failures are retried every
 * three seconds up to MAX_TRY_COUNT times, and each wait is reported to the listener set through
 * setListener. Release stops the retry loop and any running query, after which the loop reports
 * 取消支付.
 */
using System;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using RestSharp;
using Ride.util;
using Ride.net.Result;

namespace Ride.module.runnable.task.pay
{
    /// <summary>
    /// 会员充值-刷码支付任务
    /// <para>刷码支付充值会员</para>
    /// </summary>
    public class MemberRechargeMicroPayTask : BaseTask<MemberRechargeResult>
    {
        private const int MAX_TRY_COUNT = 100;
        private readonly string _mCardNo;//会员卡号
        private bool mReleased;
        QueryRechargeOrderMicroPayTask mTaskQuery;
        private Action<string> mActionQuery;
        private decimal mPrice;
        private decimal mOriginPrice;
        private string mAuthCode;
        private string recharge_id;

        /// <summary>
        /// Only the first four characters reach the logs, so 1234567890 becomes 1234****; codes of
        /// six characters or fewer are hidden entirely.
        /// </summary>
        private string MaskedAuthCode =>
            string.IsNullOrEmpty(mAuthCode) || mAuthCode.Length <= 6 ? "****" : mAuthCode.Substring(0, 4) + "****";

        public void setListener(Action<String> action)
        {
            mActionQuery = action;
        }

        public MemberRechargeMicroPayTask(decimal price, decimal originPrice, string authCode, string cardNo, string recharge_id) : base()
        {
            mPrice = price;
            mOriginPrice = originPrice;
            // authCode must not be null, since it is trimmed here.
            mAuthCode = authCode.Trim();
            _mCardNo = cardNo;
            this.recharge_id = recharge_id;
        }

        protected override MemberRechargeResult Go()
        {
            if (IsEmpty(mAuthCode)) Error("付款码不能为空", "1");
            if (mPrice <= 0) Error("错误的金额:" + DecimalUtils.Format(mPrice.ToString("F")), "1");
            string cardNo = _mCardNo;
            LogHelper.Info(String.Format("开始会员充值刷码支付，会员号{0}，金额：{1} ，付款码：{2}", cardNo, mPrice, MaskedAuthCode));

            var map = new ParamsMap();
            if (StringExtensions.NotEmpty(recharge_id)) map.Put("recharge_id", recharge_id);
            map.Put("auth_code", mAuthCode);
            map.Put("card_no", cardNo);
            // The "F" format with default precision gives two decimals in the current culture, so
            // 50 becomes "50.00".
            map.Put("original_price", mOriginPrice.ToString("F"));

            var js = new RestSharp.JsonObject();
            js["pay_method"] = "刷码支付";
            js["price"] = mPrice.ToString("F");

            var jsons = js.ToString();

            map.Put("pay_detail", jsons);

            int countTry = 0;

            // Each pass either retries after a network failure or ends the method; 100 tries with
            // 3-second waits give up after about five minutes of failures.
            while (!mReleased && countTry < MAX_TRY_COUNT)
            {
                var result = HttpRequester.PostSync<MemberRechargeResult>(ApiClient.RECHARGE, map);
                if (result == null)
                {
                    var tip ="请不要关闭窗口，检查网络并在该界面等待支付结果";
                    var msg = "网络异常情况";
                    LogHelper.Info(String.Format("刷码支付轮询({3})，单号{0}，金额：{1} ，付款码：{2}", cardNo, mPrice, MaskedAuthCode,msg) );
                    mActionQuery?.Invoke(tip);
                    Sleep(3000);
                    countTry++;
                    continue;
                }
                // The empty success branch falls through to the report and return below.
                if (result.IsSucceed())
                {
                }
                else if (result.NeedQuery())
                {
                    string tip = StringExtensions.IsEmpty(result.errmsg) ? "用户正在支付..." : result.errmsg;
                    mActionQuery?.Invoke(tip);
                    Sleep(3000);
                    // A pending payment is not retried by this loop: after one 3-second wait, the
                    // order number goes to LoopQuery, whose data becomes the task's result.
                    return LoopQuery(result.order_detail.no);
                }
                else if (!result.IsSucceed())
                {
                    string msg = result.errmsg;
                    if (IsEmpty(msg)) msg = "支付失败，未知的异常";
                    LogHelper.Info(String.Format("刷码支付失败：{3}，单号{0}，金额：{1} ，付款码：{2}", cardNo, mPrice, MaskedAuthCode, msg));
                    Error(msg, "1");
                }

                Ride.util.Reporter.Get().memberRecharge("刷码支付", JsonUtils.ToJson(map));

                LogHelper.Info("会员充值刷码支付单成功：" + result.order_detail.no +" ");
                return result;
            }
            // This is reached only when Release was called or every try ended in a network
            // failure.
            LogHelper.Info(String.Format("刷码支付取消，单号{0}，金额：{1} ，付款码：{2}", cardNo, mPrice, MaskedAuthCode) );
            Error("取消支付", "1");
            return null;
        }

        //轮询查询订单
        private MemberRechargeResult LoopQuery(string payNo)
        {
            // Any earlier query task is released before a new one starts, so the field always
            // holds the current query.
            mTaskQuery?.Release();
            mTaskQuery = new QueryRechargeOrderMicroPayTask(payNo);
            var result = mTaskQuery.Exec();
            if (!result.IsSucceed)
            {
                Error(result.ErrMsg, "1");
            }
            return result.Data;
        }

        public void Release()
        {
            // Setting the flag stops the retry loop at its next check, and any current query task
            // is released as well.
            mReleased = true;
            mTaskQuery?.Release();
        }
    }
}
