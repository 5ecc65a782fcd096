/*
 * Pays an order from the member's stored-value wallet when the order has a member and no shopping
 * card is given: it posts the amount synchronously, checks the reply and lowers the local wallet
 * balance. In any other case it makes no request and returns a new line with the same name and
 * price.
 */
using System;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.shoppingcard;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    /// <summary>
    /// 会员或者购物卡支付
    /// </summary>
    public class MemberAndShoppingCardPayTask : BaseTask<PayMethod>
    {
        QueryRechargeOrderMicroPayTask mTaskQuery;
        private Action<PayMethod> mActionOnAddPay;
        private PayMethod _payMethod;//支付方式
        private Member _member;
        private ShoppingCard _shoppingCard;
        private Order _order;

        public Action<PayMethod> ActionOnAddPay
        {
            get => mActionOnAddPay;
            set => mActionOnAddPay = value;

        }

        public MemberAndShoppingCardPayTask(ShoppingCard shoppingCard, Order order,
            PayMethod payMethod) : base()
        {
            _member = order.member;
            _shoppingCard = shoppingCard;
            _order = order;
            _payMethod = payMethod;
        }

        protected override PayMethod Go()
        {
            var pay = _payMethod;
            var order = _order;
            var name = pay.name;

            var price = pay.price;

            // The check uses the member captured at construction, but the branch then rereads
            // order.member.
            if (_member != null && _shoppingCard == null)
            {
                var member = order.member;
                var memberNo = member.vip_no;
                var orderNo = order.getNo();
                //会员扣款
                ParamsMap map = Map("price", DecimalUtils.Trim2Str(price, 2));

                string url = ApiClient.OFF_LINE_PAY;
                map.Put("card_no", memberNo);
                map.Put("order_no", orderNo);
                var result = HttpRequester.PostSync<VipPayResult>(url, map);
                CheckResult(result);
                // The wallet string is lowered only after CheckResult has run; for example, wallet
                // "100.00" and price 30 give "70.00".
                member.wallet = DecimalUtils.Trim2Str(DecimalUtils.Trim(member.wallet, 2) - price, 2);
                pay.card_no = memberNo;
                pay.pay_no = result.pay_no;

                return pay;
            }

            // The returned object is a new line built from the name and price, not the line that
            // was passed in.
            return new PayMethod(name, price, 0);
        }
    }
}
