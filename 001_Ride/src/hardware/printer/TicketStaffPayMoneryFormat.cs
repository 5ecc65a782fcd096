/*
 * Turns a cashier cash-handover map into ticket rows. The ticket holds a header, the cashier and
 * the shift's start and end times, one row per note or coin denomination with its count and
 * amount, and the totals. Counts are read from map keys "100" down to "1", plus "05" for 0.5 and
 * "01" for 0.1; a missing key counts as "0". The totals are printed from "totalcount" and
 * "totalprice" as given, not recomputed from the rows. Footer text, feed lines and the paper cut
 * follow the same device settings as the other ticket formats.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.module.setting;
using Ride.util;
using Ride.module.shop;
using Ride.module.shop.model;

namespace Ride.hardware.printer
{
    /// <summary>
    /// 生成交班详情小票格式
    /// </summary>
    public class TicketStaffPayMoneryFormat
    {
        public static List<string[]> Format(Map<string, string> map, Printer printer)
        {
            PrintData printData = new PrintData();
            string shopName = ShopConfigUtils.Get().GetShop().name;
            string title = ShopConfigUtils.Get().GetTicketTitleText();
            if (title.NotEmpty())
                shopName = Regex.Replace(title, "{\\$店名}", shopName);
            if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize)
            {
                printData.setFontSize("大号");
                printData.Center(shopName, printer.spe, "大号");
                printData.setFontSize("小号");
            }
            else
            {
                printData.Center(shopName, printer.spe);
            }
            printData.Center("收银员交款单据", printer.spe);
            printData.printLine();
            var staffno = map.Get("staffno");
            // If no staff matches the number, the line shows only the number.
            Staff staff = ShopConfigUtils.Get().GetStaffByNo(staffno);
            if (staff != null)
            {
                printData.print("收银员:" + staff.name + "(" + staffno + ")");
            }
            else
            {
                printData.print("收银员:" + staffno);
            }
            printData.print("交班开始时间:" + map.Get("begintime"));
            printData.print("交班结束时间:" + map.Get("endtime"));
            printData.printLine();
            string count;

            //100
            count = map.Get("100") ?? "0";
            // Each row shows the count in its label and count times face value as the amount. For
            // example, "3" for the 100 note gives "100元(3)张" with 300 formatted by
            // DecimalUtils.Format.
            var hundred = "100元(" + count + ")张";
            printData.print3Str(hundred, "金额", Format(count, 100));
            // Separator lines group the rows as 100 | 50, 20, 10 | 5, 1 | 0.5, 0.1.
            printData.printLine();

            //50
            count = map.Get("50") ?? "0";
            var fifty = "50元(" + count + ")张";
            printData.print3Str(fifty, "金额", Format(count, 50));

            //20
            count = map.Get("20") ?? "0";
            var twenty = "20元(" + count + ")张";
            printData.print3Str(twenty, "金额", Format(count, 20));

            //10
            count = map.Get("10") ?? "0";
            var ten = "10元(" + count + ")张";
            printData.print3Str(ten, "金额", Format(count, 10));
            printData.printLine();


            //5
            count = map.Get("5") ?? "0";
            var five = "5元(" + count + ")张";
            printData.print3Str(five, "金额", Format(count, 5));

            //1
            count = map.Get("1") ?? "0";
            var one = "1元(" + count + ")张";
            printData.print3Str(one, "金额", Format(count, 1));
            printData.printLine();

            //0.5
            count = map.Get("05") ?? "0";
            // The 0.5 and 0.1 counts are stored under the keys "05" and "01", not "0.5" and "0.1".
            var zeroFive = "0.5元(" + count + ")张";
            printData.print3Str(zeroFive, "金额", Format(count, (float)0.5));

            //0.1
            count = map.Get("01") ?? "0";
            var zeroOne = "0.1元(" + count + ")张";
            printData.print3Str(zeroOne, "金额", Format(count, (float)0.1));
            printData.printLine();
            // These totals come straight from the map, so a missing key prints an empty value.
            printData.print("合计数量:" + map.Get("totalcount") + "张");
            printData.print("合计金额:" + map.Get("totalprice") + "元");
            string receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty())
            {
                printData.printLine();
                printData.Center(receiptBottomInfo, printer.spe, "小号");
            }
            int count1 = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (count1 > 0)
                printData.feedLine(count1);
            if (GlobalSetting.Get().DeviceSetting.CutPaper)
                printData.paperCut();
            return printData.getPrintData();
        }

        /// <summary>
        /// Parses the count with DecimalUtils.ParseInt and multiplies it by the face value as a
        /// float, e.g. "4" and 0.5 give 2.
        /// </summary>
        private static string Format(string count, float price)
        {
            return DecimalUtils.Format(DecimalUtils.ParseInt(count) * price);
        }
    }
}
