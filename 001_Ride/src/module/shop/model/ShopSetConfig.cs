/*
 * Holds shop-level payment and prepaid-gift settings as strings and turns them into booleans and a
 * rate. Each flag needs an exact match on a non-empty value. card_uses_principal_first defaults to
 * "否", so principal-first use is off unless configured.
 */
using System;
using Ride.util;
using Newtonsoft.Json;

namespace Ride.module.shop.model
{
    public class ShopSetConfig
    {
        public string cash_ip { get; set; }
        /// <summary>
        /// 允许预付赠送减价
        /// </summary>
        public string allow_handsel_price_to_reduce { get; set; }
        /// <summary>
        /// 预付赠送减价比例
        /// </summary>
        public string handsel_price_reduction_rate { get; set; }
        /// <summary>
        /// 预付赠送减价范围
        /// </summary>
        public string handsel_price_reduction_range { get; set; }
        public string is_tq_mch { get; set; }

        public string card_uses_principal_first { get; set; } = "否";
        public ServiceParams serviceParams { get; set; }

        /// <summary>
        /// Compares against "True" exactly and case-sensitively, so values like "true" or "1" give
        /// false.
        /// </summary>
        public bool getIsTQPay()
        {
            return notEm(is_tq_mch) && is_tq_mch.Equals("True");
        }

        public bool getShoppingCardUsesPrincipalFirst()
        {
            return notEm(card_uses_principal_first) && card_uses_principal_first.Equals("是");
        }

        public bool allowShoppingCardHandsel()
        {
            return notEm(allow_handsel_price_to_reduce) && allow_handsel_price_to_reduce.Equals("是");
        }

        public bool handselAllPro()
        {
            return notEm(handsel_price_reduction_range) && handsel_price_reduction_range.Equals("全场");
        }

        /// <summary>
        /// Parses the percentage text and turns it into a fraction. For example, "15" parses to 15,
        /// and 15 / 100 = 0.15 goes through Trim again. A parsed zero returns 0 at once.
        /// </summary>
        public float handselReduceRate()
        {
            float tmp = DecimalUtils.Trim(handsel_price_reduction_rate);
            if (tmp == 0f)
            {
                return 0f;
            }

            return DecimalUtils.Trim(tmp / 100);
        }

        private bool em(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        private bool notEm(string text)
        {
            return !em(text);
        }
    }
}
