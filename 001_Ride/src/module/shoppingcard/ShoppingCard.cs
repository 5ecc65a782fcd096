/*
 * Shopping card data whose amounts and status are kept as strings. getPrice and getGiftPrice parse
 * the amounts through DecimalUtils.Trim whenever a number is needed.
 */
using Ride.util;

namespace Ride.module.shoppingcard
{
    public class ShoppingCard
    {
        public string no { get; set; }
        public string price { get; set; }
        public string handsel_price { get; set; }
        public string end_time { get; set; }
        public string name { get; set; }
        public string sale_status { get; set; }
        public string password { get; set; }

        public float getPrice()
        {
            return DecimalUtils.Trim(price);
        }

        public float getGiftPrice()
        {
            return DecimalUtils.Trim(handsel_price);
        }

        /// <summary>
        /// Status checks need an exact match with "正常" or "预售"; a null or empty status makes both
        /// checks false.
        /// </summary>
        public bool isNormalStatus()
        {
            return !string.IsNullOrEmpty(sale_status) && sale_status.Equals("正常");
        }

        public bool isPreSaleStatus()
        {
            return !string.IsNullOrEmpty(sale_status) && sale_status.Equals("预售");
        }
    }
}
