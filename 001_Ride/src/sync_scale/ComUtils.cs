/*
 * Helpers that turn a product's stored price and unit into the figures that scale uploads need.
 * getRealSalesPrice uses the promotion price while now lies strictly between the promotion start
 * and end. The getProPrice variants pass that price through getDoublePriceOfKg or
 * getDoublePriceOfjin, rescaling it from the product's unit to a per-kilogram or per-斤 price. They
 * then return it as text, or as an integer with the decimal point removed. Other helpers take a
 * department prefix from the bar code, classify units as weighed or not, and clean a shelf-life
 * value.
 */
using System;
using System.Globalization;
using Ride.module.product.model;
using Ride.util;

namespace Ride.sync_scale
{
    internal class ComUtils
    {
        public static string getDepId(SyncProduct product)
        {
            // Takes the first two characters of bar_code; this throws when bar_code is null or
            // shorter than two characters.
            return product.bar_code.Substring(0, 2);
        }

        public static string getRealSalesPrice(SyncProduct product)
        {
            // Ordinal comparison orders these strings by time only because the yyyy-MM-dd HH:mm:ss
            // format is zero-padded, so the promotion fields must use the same format.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string price = product.price;
            if (product.promotion_price == null) return price;
            //check temporary price

            if (string.Compare(now, product.promotion_start_time, System.StringComparison.Ordinal) > 0 &&
                string.Compare(now, product.promotion_end_time, System.StringComparison.Ordinal) < 0)
            {
                price = product.promotion_price;
            }

            return price;
        }

        public static string getProPrice(SyncProduct product)
        {
            var price = getRealSalesPrice(product);
            return getDoublePriceOfKg(price, product.unit_name) + "";
        }

        public static string getProPriceToJin(SyncProduct product)
        {
            var price = getRealSalesPrice(product);
            return getDoublePriceOfjin(price, product.unit_name).ToString(CultureInfo.InvariantCulture);
        }

        public static string getProPriceToKg(SyncProduct product)
        {
            var price = getRealSalesPrice(product);
            var pi = getDoublePriceOfKg(price, product.unit_name);
            return DecimalUtils.Format(pi);
        }

        public static int getNoDecimalProPrice(SyncProduct product)
        {
            var price = getRealSalesPrice(product);
            var pi = getDoublePriceOfKg(price, product.unit_name);
            var temp = DecimalUtils.Format(pi);
            // Drops the decimal point from the formatted text, so the integer's scale follows the
            // digits DecimalUtils.Format keeps; text of "12.50" would give 1250.
            temp = temp.Replace(".", "");

            return DecimalUtils.ParseInt(temp);
        }

        /// <summary>
        /// Converts a price per unit into a price per 斤, treating 斤 as 500 g. For example, 20 per
        /// kg gives 10, 0.05 per g gives 25, and 3 per 两 gives 30. Unknown units, including null,
        /// leave the number unchanged, and double.Parse throws on text that is not a number.
        /// </summary>
        public static double getDoublePriceOfjin(string price, string unit)
        {
            double doublePrice = 0;
            switch (unit)
            {
                case "kg":
                case "KG":
                case "Kg":
                case "kG":
                case "千克":
                case "公斤":
                    doublePrice = double.Parse(price) / 2;
                    break;
                case "斤":
                case "500g":
                case "500G":
                    doublePrice = double.Parse(price);
                    break;
                case "g":
                case "G":
                case "克":
                    doublePrice = double.Parse(price) * 500;
                    break;
                case "两":
                    doublePrice = double.Parse(price) * 10;
                    break;
                default:
                    doublePrice = double.Parse(price);
                    break;
            }

            return doublePrice;
        }

        /// <summary>
        /// Same unit table scaled to one kilogram: 10 per 斤 gives 20, 0.05 per g gives 50, and 3
        /// per 两 gives 60.
        /// </summary>
        public static double getDoublePriceOfKg(string price, string unit)
        {
            double doublePrice = 0;
            switch (unit)
            {
                case "kg":
                case "KG":
                case "Kg":
                case "kG":
                case "千克":
                case "公斤":
                    doublePrice = double.Parse(price);
                    break;
                case "斤":
                case "500g":
                case "500G":
                    doublePrice = double.Parse(price) * 2;
                    break;
                case "g":
                case "G":
                case "克":
                    doublePrice = double.Parse(price) * 1000;
                    break;
                case "两":
                    doublePrice = double.Parse(price) * 20;
                    break;
                default:
                    doublePrice = double.Parse(price);
                    break;
            }

            return doublePrice;
        }

        /// <summary>
        /// Returns "0" for the weighed units listed and "1" for anything else; RDApi turns this
        /// into its own weight-unit code.
        /// </summary>
        public static string getUnit(string unit)
        {
            switch (unit)
            {
                case "kg":
                case "KG":
                case "Kg":
                case "kG":
                case "千克":
                case "公斤":
                case "斤":
                case "500g":
                case "g":
                case "G":
                case "克":
                case "两":
                    return "0";
                default:
                    return "1";
            }
        }

        public static int isModifyPrice(string pro)
        {
            return 1;
        }

        /**
         * 获取当前执行目录
         *
         * @return
         */
        public static string getCurrPath()
        {
            return System.AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 过滤异常数据
        /// </summary>
        /// <param name="qgp"></param>
        /// <returns></returns>
        public static string GetQgp(string qgp)
        {
            // Null, empty and any value containing a dot become "0"; otherwise the unit 天 is
            // stripped, so "30天" becomes "30".
            if (string.IsNullOrEmpty(qgp))
            {
                qgp = "0";
            }
            else if (qgp.IndexOf(".", System.StringComparison.Ordinal) != -1)
            {
                qgp = "0";
            }

            qgp = qgp.Replace("天", "");
            return qgp;
        }
    }
}
