/*
 * Posts one stored-value wallet payment for a member card and order, sending price and the
 * gift-money part each trimmed to two decimals, and returns the reply after CheckResult has
 * checked it.
 */
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    /// <summary>
    /// 会员储值钱包支付任务
    /// </summary>
    public class MemberPayTask : BaseTask<VipPayResult>
    {
        private readonly string VipNo;
        private readonly string OrderNo;
        private readonly float Price;
	    private readonly float PresentWalletPay;

        public MemberPayTask(string vipNo,string orderNo,float price, float presentWalletPay)
        {
            VipNo = vipNo;
            OrderNo = orderNo;
            Price = price;
            PresentWalletPay = presentWalletPay;
        }

        protected override VipPayResult Go()
        {
            var map = Map("price", Ride.util.DecimalUtils.Trim2Str(Price, 2));
	        // present_price is the part paid from gift money and is sent alongside price.
	        map.Put("present_price", DecimalUtils.Trim2Str(PresentWalletPay, 2));//赠送金支付
            map.Put("card_no", VipNo);
            map.Put("order_no", OrderNo);

            string url = ApiClient.OFF_LINE_PAY;
            var result = HttpRequester.PostSync<VipPayResult>(url, map);
            CheckResult(result);

            return result;
        }
    }
}
