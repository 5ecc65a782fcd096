/*
 * One recharge record of a shopping card, carrying amounts, remaining balances, the payment type
 * and the card itself. All amounts stay strings. Only price is parsed, by getPrice; the left_ and
 * handsel amounts have no parsing helper here.
 */
using Ride.util;

namespace Ride.module.shoppingcard
{
    public class ShoppingCardRechargeOrder
    {
        public string real_price { get; set; }
        public string id { get; set; }

        public string shopping_card_id { get; set; }

        public string no { get; set; }

        public string biz_no { get; set; }

        public string price { get; set; }

        public string left_price { get; set; }

        public string handsel_price { get; set; }

        public string left_handsel_price { get; set; }

        public string remark { get; set; }

        public string comment { get; set; }

        public string pay_type { get; set; }

        public string create_time { get; set; }

        public string shop_card_no { get; set; }

        public ShoppingCard shop_card { get; set; }

        public float getPrice()
        {
            return DecimalUtils.Trim(price);
        }
    }
}
