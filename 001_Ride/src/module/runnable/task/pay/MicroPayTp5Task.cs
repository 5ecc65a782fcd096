/*
 * Runs a scan-code payment for one order by posting the auth code, order number and price to
 * MICRO_PAY_TP5. A null response is treated as a network failure: it waits 3 seconds and resubmits
 * by calling Go again. A response that needs querying switches to polling QUERY_PAY_V2 every 3
 * seconds, passing status text to the listener. A success with pay status "已支付" is turned into a
 * paid PayMethod. tryCount is shared by resubmits and polls, and Release sets a flag that those
 * loops check after each wait.
 */
using System;
using HandyControl.Controls;
using Ride.util;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;

namespace Ride.module.runnable.task.pay;

public class MicroPayTp5Task : BaseTask<module.order.model.PayMethod>
{
    /// <summary>
    /// Counts both recursive resubmits and query polls. Go reports too many attempts once this
    /// exceeds MAX_TRY_COUNT, which allows roughly 100 rounds of about 3 seconds each.
    /// </summary>
    private       int                   tryCount     = 0;
    private const int                   MAX_TRY_COUNT = 100;
    private readonly string             mOrderNo;
    private          bool               mReleased;
    private          Action<string>     mActionQuery;
    
    /// <summary>
    /// The callback receives user-facing status text each time the task waits.
    /// </summary>
    public void setListener(Action<string> action)
    {
        mActionQuery = action;
    }
    private float  mPrice;
    private string mAuthCode;

    public MicroPayTp5Task(float price, string authCode, string orderNo)
    {
        mPrice    = price;
        mAuthCode = authCode.Trim();
        mOrderNo  = orderNo;
    }

    /// <summary>
    /// Keeps only the last four characters for logs. "1234567890" becomes "******7890", and codes
    /// of four characters or fewer become "****".
    /// </summary>
    private string MaskedAuthCode()
    {
        if (string.IsNullOrEmpty(mAuthCode) || mAuthCode.Length <= 4)
            return "****";
        return new string('*', mAuthCode.Length - 4) + mAuthCode.Substring(mAuthCode.Length - 4);
    }

    protected override module.order.model.PayMethod Go()
    {
        // Checked again on every recursive call, so resubmits after network failures are also
        // capped.
        if (tryCount > MAX_TRY_COUNT)
            Error("尝试次数过多,已取消支付", "1");
        if (IsEmpty(mAuthCode))
            Error("付款码不能为空", "1");
        if (mPrice <= 0) Error("错误的金额:" + DecimalUtils.Format(mPrice), "1");
        LogHelper.Info($"开始刷码支付，单号{mOrderNo}，金额：{mPrice} ，付款码：{MaskedAuthCode()}");
        ParamsMap             config = Map();
        config.Put("auth_code", mAuthCode);
        config.Put("no",        mOrderNo);
        config.Put("price",     DecimalUtils.Trim2Str(mPrice, 2));
        MicroPayTp5Result res = HttpRequester.PostSync<MicroPayTp5Result>(ApiClient.MICRO_PAY_TP5, config, 10);
        // Resubmits the same auth code and order number, and the recursion's result becomes this
        // call's result. The release flag is checked only after the sleep, so a cancel takes
        // effect within about 3 seconds.
        if (res == null)
        {
            //网络异常情况下
            var msg    = "请不要关闭窗口，检查网络并在该界面等待支付结果";
            var reason = "网络异常情况";
            LogHelper.Info($"刷码支付轮询({reason})，单号{mOrderNo}，金额：{mPrice} ，付款码：{MaskedAuthCode()}");
            mActionQuery?.Invoke(msg);
            Sleep(3000);
            if (mReleased)
                Error("取消支付", "1");
            tryCount++;
            return Go(); //再次支付看看
        }

        MicroPayTp5Result.Result ret = res.result;

        // The query uses the number returned by the payment call, not mOrderNo.
        if (res.needQuery())
        {
            //走到这里说明需要查询
            string no = ret.no; //需要查询的单号
            while (true)
            {
                if (mReleased)
                    Error("取消支付", "1");
                if (tryCount > MAX_TRY_COUNT)
                    Error("尝试次数过多,已取消支付", "1");
                tryCount++;

                ParamsMap queryConfig = Map("no", no);
                res = HttpRequester.PostSync<MicroPayTp5Result>(ApiClient.QUERY_PAY_V2, queryConfig, 10);
                // A missing response or a still-pending status keeps polling. The remark from the
                // server, or a default "paying" text, is forwarded to the listener.
                if (res == null || res.needQuery())
                {
                    var msg = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                    if (res != null)
                    {
                        string remark = res.result.remark;
                        msg = IsEmpty(remark) ? "用户正在支付..." : remark;
                    }

                    mActionQuery?.Invoke(msg);
                    Sleep(3000);
                    continue;
                }

                ret = res.result;
                // Any final answer other than a successful result with paid status is reported as
                // a failure.
                if (!res.IsSucceed() || ret == null || !ret.pay_status.Equals("已支付"))
                {
                    string errmsg        = res.errmsg;
                    string remark        = ret?.remark;
                    string pay_status    = ret?.pay_status;
                    // The error text falls back in order: the response errmsg, then the remark,
                    // then the pay status, then a generic unknown-failure message.
                    if (IsEmpty(errmsg) && remark     != null) errmsg = remark;
                    if (IsEmpty(errmsg) && pay_status != null) errmsg = pay_status;
                    if (IsEmpty(errmsg)) errmsg                       = "支付失败，未知的异常";
                    LogHelper.Info($"刷码支付失败：{errmsg}，单号{mOrderNo}，金额：{mPrice} ，付款码：{MaskedAuthCode()}");
                    Error(errmsg, "1");
                }
             
                break;
            }
        }
        else
        {
            if (!res.IsSucceed() || ret == null || !ret.pay_status.Equals("已支付"))
            {
                string errmsg        = res.errmsg;
                string remark        = ret?.remark;
                if (IsEmpty(errmsg) && remark     != null) errmsg = remark;
                string pay_status = ret?.pay_status;
                if (IsEmpty(errmsg) && pay_status != null) errmsg = pay_status;
                if (IsEmpty(errmsg)) errmsg                       = "支付失败，未知的异常";
                LogHelper.Info($"刷码支付失败：{errmsg}，单号{mOrderNo}，金额：{mPrice} ，付款码：{MaskedAuthCode()}");
                Error(errmsg, "1");
            }
        }

        module.order.model.PayMethod payMethod = new module.order.model.PayMethod();
        payMethod.auth_code  = mAuthCode;
        // Both fee and fee_back_price take the parsed server fee. The price is set only when the
        // server returns one, and the amount requested here is never copied in.
        payMethod.fee        = payMethod.fee_back_price = DecimalUtils.Parse(ret.fee);
        if(!string.IsNullOrEmpty(ret.price))
            payMethod.price      = DecimalUtils.Trim(ret.price, 2);
        payMethod.name       = ret.pay_method;
        payMethod.pay_no     = ret.no;
        payMethod.paid       = true;
        LogHelper.Info($"刷码支付成功{payMethod.name}，单号{mOrderNo}，金额：{mPrice} ，付款码：{MaskedAuthCode()}");
        return payMethod;
    }


    /// <summary>
    /// Only raises the flag. A running Go notices it at its next check after a wait, not
    /// immediately.
    /// </summary>
    public void Release()
    {
        mReleased = true;
    }
}
