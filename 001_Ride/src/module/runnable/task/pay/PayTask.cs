/*
 * Settles one payment line of an order according to the pay method's name. Scan-code payments are
 * only echoed back here as a new PayMethod with zero input, and their actual charging is done by
 * MicroPayTp5Task. Balance and member-debt payments require an online, logged-in, non-local
 * member. They post to different endpoints and then deduct the amount from the member's local
 * wallet. All other methods return a new PayMethod carrying the input price.
 */
using Ride.@global;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using System;

namespace Ride.module.runnable.task.pay;

public class PayTask : BaseTask<PayMethod>
{
    private PayMethod mPay;
    private Order     mOrder;
    private string    mOrderNo;

    public Action<PayMethod> ActionOnAddPay
    {
        get; set;
    }
    public PayTask(Order order, PayMethod pay)
    {
        mPay     = pay;
        mOrder   = order;
        mOrderNo = mOrder.getNo();
    }
    protected override PayMethod Go()
    {
        bool performanceTestMode = GlobalSetting.Get().CommonSetting.PracticeMode;
        PayMethod pay      = mPay;
        Order     order    = mOrder;
        switch (pay.name)
        {
            // The third argument is 0 here, while other methods keep pay.inputPrice at the end.
            case "刷码支付":
                return new PayMethod(pay.name, pay.price, 0);
            case "余额支付":
            case "会员挂账":
                if (Global.sOfflineMode)
                    Error("离线模式下禁止使用会员挂账", "1");
                if (!order.isLogined())
                    Error("请先登录会员", "1");
                module.member.model.Member member = order.member;
                if (member != null && member.is_location_member)
                    Error("本地登录的会员禁止使用会员挂账", "1");
                string vipNo   = member.vip_no;
                string orderNo = order.getNo();

                // Both endpoints take the price trimmed to two places. Balance payment names its
                // fields card_no and order_no, while member debt uses vip_no and no.
                ParamsMap config = Map("price", DecimalUtils.Trim2Str(pay.price, 2));
                string    api    = ApiClient.OFF_LINE_PAY;

                if (pay.name.Equals("余额支付"))
                {
                    config.Put("card_no", vipNo);
                    config.Put("order_no", orderNo);
                }
                else
                {
                    api = ApiClient.MEMBER_DEBT;
                    config.Put("vip_no", vipNo);
                    config.Put("no", orderNo);
                }

                VipPayResult result;
                // Practice mode sends no request and leaves pay_no empty, yet the wallet is still
                // reduced below.
                if (performanceTestMode)
                {
                    result       = new VipPayResult();
                    pay.pay_no = "";
                }
                else
                {
                    result = HttpRequester.PostSync<VipPayResult>(api, config, 10);
                    CheckResult(result);
                }
                // Updates the in-memory wallet string. For example, a wallet of 100 and a price of
                // 30 leaves 70, formatted to two places.
                member.wallet = DecimalUtils.Trim2Str(DecimalUtils.Trim(member.wallet, 2) - pay.price, 2);

                pay.card_no = vipNo;
                pay.pay_no  = result.pay_no;
                return pay;
        }
        // Also reached by names not listed in the switch, which pass through with their name and
        // amounts unchanged.
        return new PayMethod(pay.name, pay.price, pay.inputPrice);
    }
}
