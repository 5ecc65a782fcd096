    /*
     * Builds pay and refund numbers from the current local time plus random digits. A pay number
     * is a yyMMddHHmmss stamp, then the shop id, then a three-digit random suffix. A refund number
     * keeps the first two characters of the order number and adds a yyyyMMddHHmmss stamp and a
     * five-digit random number.
     */
    using System;
    using Ride.module.shop;

    namespace Ride.util
    {
        public class GetPayNoUtile
        {
            public static string GetPayNo()
            {
                var datetimeStr = $"{DateTime.Now:yyMMddHHmmss}";
                var shop_id = ShopConfigUtils.Get().GetShopId();
                var suffix = GetSuffix();
                return datetimeStr + shop_id + suffix;
            }

            private static string GetSuffix()
            {
                // The upper bound of Next is exclusive, so the suffix is always 100 to 999,
                // exactly three digits.
                return new Random().Next(100, 1000).ToString();
            }

            /// <summary>
            /// 获取退款单号
            /// </summary>
            public static string GetRefundNo(string orderNo)
            {
                var random = new Random().Next(10000, 100000);
                // 日期
                var timeTmp = $"{DateTime.Now:yyyyMMddHHmmss}";
                // Substring(0, 2) throws when orderNo is null or shorter than two characters.
                return orderNo.Substring(0, 2) + timeTmp + random;
            }
        }
    }
