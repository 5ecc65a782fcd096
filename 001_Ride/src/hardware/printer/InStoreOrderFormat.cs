/*
 * Builds the in-store dine-in receipt for a Dinner order. Format lays out table number, order
 * number, order time, a column table of products, totals, discounts and payment lines as one
 * string through TextFormatUtil. PrintFormat wraps that string in PrintData commands for the inner
 * printer, adding a centred shop-name title and an optional extra feed. Format can also be called
 * on its own with an explicit paper width, and falls back to the device setting when none is
 * given.
 */
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ride.hardware.printer
{
    public static class InStoreOrderFormat
    {
        public static List<string[]> PrintFormat(Dinner order)
        {
            Printer printer = Printer.getInnerPrinter();
            string format = Format(order, printer.spe);
            PrintData printData = new PrintData();
            // The title is the shop name, two spaces and the day serial number; a shop named A
            // with serial 12 gives "A  #12".
            string title = ShopConfigUtils.Get().GetShop().name + "  #" + order.day_serial_num;
            // When the payable-font setting is on, only the title uses the large size, and the
            // font is switched back to small so the body is not printed large.
            if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize)
            {
                printData.setFontSize("大号");
                printData.Center(title, printer.spe, "大号");
                printData.setFontSize("小号");
            }
            else
            {
                printData.Center(title, printer.spe, "小号");
            }
            format += Environment.NewLine;
            printData.print(format, true);
            // Feed lines are added only for a positive count, so zero or a negative setting adds
            // none.
            int extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (extraFeedLineCount > 0)
            {
                printData.feedLine(extraFeedLineCount);
            }
            return printData.getPrintData();
        }

        public static string Format(Dinner order, string spe = "", Printer printer = null)
        {
            if (string.IsNullOrEmpty(spe))
            {
                spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            }
            TextFormatUtil tf = new TextFormatUtil(spe);
            // Only the exact string "80mm" counts as wide paper, and any other width takes the
            // 3-unit price columns below.
            bool is80mm = spe.Equals("80mm");
            StringBuilder sb = new StringBuilder();
            sb.Append("\n");
            sb.Append("桌号：" + order.table_no + "\n");
            sb.Append("订单号：" + order.no + "\n");
            sb.Append("下单时间：" + (order.create_time) + "\n");
            tf.WriteLine();
            sb.Append(tf.endLine());
            // Both prolist and pay_detail must be non-null, because the List constructor rejects a
            // null source.
            List<WaitDealOrderPro> pros = new List<WaitDealOrderPro>(order.prolist);
            List<PayDetail> payDetails = new List<PayDetail>(order.pay_detail);
            // On 80mm the header spans 4.5+2+2+2 = 10.5 units and each product row spans 6.5+2+2 =
            // 10.5; otherwise both span 12.5. The product row's 6.5 first cell covers the name and
            // quantity columns because the name is printed on its own line above it.
            float width = is80mm ? 2 : 3;
            tf.addLineElement("品名", 4.5f, 0)
                .addLineElement("数/重", 2, 2)
                .addLineElement("单价", width, 2)
                .addLineElement("小计", width, 2);
            sb.Append(tf.endLine());

            string name, price, product_price, numUnitName;
            foreach (var pro in pros)
            {
                name = pro.name;
                price = pro.price;
                product_price = pro.product_price;
                numUnitName = pro.num + pro.unit_name;
                sb.Append(name + "\n");
                // The unit-price column takes product_price, while the subtotal column takes
                // price.
                tf.addLineElement(numUnitName, 6.5f, 2)
                    .addLineElement(product_price, width, 2)
                    .addLineElement(price, width, 2);
                sb.Append(tf.endLine());
            }
            tf.WriteLine();
            sb.Append(tf.endLine());
            tf.addLineElement("合计：", 1, 0)
                .addLineElement(order.original_price, 1, 2);
            sb.Append(tf.endLine());
            tf.addLineElement("实收：", 1, 0)
                .addLineElement(order.price, 1, 2);
            sb.Append(tf.endLine());

            var discount_detail = order.discount_detail;

            // Discount rows are skipped when discount_detail is null or empty, and a missing name
            // or price prints as an empty cell.
            if (discount_detail != null && discount_detail.Count > 0)
            {
                foreach (var product in order.discount_detail)
                {
                    tf.addLineElement(product.name ?? "", 1, 0)
                        .addLineElement(product.price ?? "", 1, 2);
                    sb.Append(tf.endLine());
                }
            }

            tf.WriteLine();
            sb.Append(tf.endLine());
            // Each payment is printed as a plain "method：amount" line outside the column layout.
            foreach (PayDetail payDetail in payDetails)
            {
                sb.Append(payDetail.pay_method + "：" + payDetail.price + "\n");
            }
            return sb.ToString();
        }
    }
}
