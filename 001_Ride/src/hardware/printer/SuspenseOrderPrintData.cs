/*
 * Builds printer command lists for online-mall orders that are picked up or delivered. One Format
 * overload takes a ThirdOrDelivery and one takes an OnlineOrder, and both follow the same
 * sequence: a large centred title, order and recipient details, a product table, large totals, an
 * optional footer, extra feed and an optional paper cut. The overloads differ in how the
 * pickup-or-delivery label is chosen and in the product item type. Private helpers hand number
 * formatting to DecimalUtils, and all output is accumulated in one PrintData whose command list is
 * returned.
 */
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.util;
using System;
using System.Collections.Generic;

namespace Ride.hardware.printer
{
    public class SuspenseOrderPrintData
    {
        public static List<string[]> Format(ThirdOrDelivery order, Printer printer)
        {
            PrintData data = new PrintData();
            //取单码
            string num = order.code;
            string text = ShopConfigUtils.Get().GetShop().name;
            // When a ticket title is configured it replaces the plain shop name, and the literal
            // placeholder {$店名} inside it is swapped for the shop name. For example, a title "Hi
            // {$店名}" with shop A prints "Hi A".
            string titleContent = ShopConfigUtils.Get().GetTicketTitleText();
            //如果有小票标题显示的内容,还需要经过字符传替换
            if (StringExtensions.NotEmpty(titleContent)) text = System.Text.RegularExpressions.Regex.Replace(titleContent, "{\\$店名}", text);
            // The pickup code is appended as "#code", so the title and code share the large
            // centred line.
            if (StringExtensions.NotEmpty(num)) text += "#" + num;
            // 店名
            data.setFontSize("大号");
            data.Center(text, printer.spe, "大号");
            // The font returns to small right after the title, so everything below prints small
            // until the totals.
            data.setFontSize("小号");
            // After a blank line, the order is labelled delivery when it has a non-empty address
            // and pickup otherwise; the address line further down uses the same test.
            data.print("\n", true);

            //线上订单：外送或自提
            data.print(StringExtensions.NotEmpty(order.address) ? "线上商城外送单" : "线上商城自提单", true);
            //取餐码
            if (!TextUtils.isEmpty(num))
            {
                data.print("取货码：" + num, true);
            }

            // Any exception while building the appointment line is swallowed so the rest of the
            // ticket still prints; the order-time line below is guarded the same way.
            try
            {
                data.print("预约时间：" + order.service_time, true);
            }
            catch (Exception)
            {
            }

            //具体信息
            //收货人输出
            data.print("收货人：" + order.name, true);
            // 地址信息输出
            if (StringExtensions.NotEmpty(order.address))
            {
                data.print("收货地址：" + order.address, true);
            }

            data.print("联系方式：" + order.tel, true);
            // The payment status is a fixed paid label and is not read from the order.
            data.print("支付状态：已支付", true);
            data.print("包装费：" + order.package_price, true);
            data.print("配送费：" + order.delivery_price, true);
            data.print("订单号：" + order.no, true);
            try
            {
                data.print("下单时间：" + order.create_time, true);
            }
            catch (Exception)
            {
            }

            data.printLine();

            List<WaitDealOrderPro> pros = order.product_list;
            // Each product takes two lines: its name alone, then a row with a blank first cell
            // under the name column followed by quantity, unit price and subtotal.
            data.print4Str("品名", "数量", "单价", "小计");
            foreach (var pro in pros)
            {
                string proName = pro.product_name;
                string price = Format(pro.price);
                // The quantity text is the trimmed num passed to Trim2Str with scale 3, then a
                // slash and the unit name.
                string num1 = trim2str(DecimalUtils.Trim(pro.num, 5), 3) + "/" + pro.unit_name;
                // The subtotal is recomputed here as trimmed quantity times trimmed price instead
                // of being read from the item; for example, quantity 2 at price 3.5 gives 7 before
                // formatting.
                string summary = Format(DecimalUtils.Trim(pro.num, 5) * DecimalUtils.Trim(pro.price, 2));
                data.print(proName, true);
                data.print4Str(" ", num1, price, summary);
            }
            data.printLine();

            data.setFontSize("大号");
            // Both the total and the amount received print order.price in large font, and the font
            // is reset to small afterwards.
            data.print2Str("合计：", Format(order.price));
            data.print2Str("实收：", Format(order.price));
            data.setFontSize("小号");
            var receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            // The footer text and its separator line appear only when the bottom-info setting is
            // non-empty.
            if (receiptBottomInfo.NotEmpty())
            {
                data.printLine();
                data.Center(receiptBottomInfo, printer.spe, "小号");
            }
            // Extra feed is emitted before the optional cut, so the blank lines sit above the cut.
            int extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (extraFeedLineCount > 0)
            {
                data.feedLine(extraFeedLineCount);
            }

            if (GlobalSetting.Get().DeviceSetting.CutPaper)
            {
                data.paperCut();
            }
            return data.getPrintData();
        }

        public static List<string[]> Format(OnlineOrder order, Printer printer)
        {
            PrintData data = new PrintData();
            //取单码
            string num = order.code;
            string text = ShopConfigUtils.Get().GetShop().name;
            string titleContent = ShopConfigUtils.Get().GetTicketTitleText();
            //如果有小票标题显示的内容,还需要经过字符传替换
            if (StringExtensions.NotEmpty(titleContent)) text = System.Text.RegularExpressions.Regex.Replace(titleContent, "{\\$店名}", text);
            if (StringExtensions.NotEmpty(num)) text += "#" + num;
            // 店名
            data.setFontSize("大号");
            data.Center(text, printer.spe, "大号");
            data.setFontSize("小号");
            data.print("\n", true);
            //线上订单：外送或自提
            if (!TextUtils.isEmpty(order.type))
            {
                // For an OnlineOrder the label wraps order.type between fixed words, and it is
                // left out entirely when type is empty.
                string mallType = "线上商城" + order.type + "单";
                data.print(mallType ?? "", true);
            }
            //取餐码
            if (!TextUtils.isEmpty(num))
            {
                data.print("取货码：" + num, true);
            }

            try
            {
                data.print("预约时间：" + order.service_time, true);
            }
            catch (Exception)
            {
            }

            //具体信息
            //收货人输出
            data.print("收货人：" + order.name, true);
            // 地址信息输出
            if (StringExtensions.NotEmpty(order.address))
            {
                data.print("收货地址：" + order.address, true);
            }

            data.print("联系方式：" + order.tel, true);
            data.print("支付状态：已支付", true);
            data.print("包装费：" + order.package_price, true);
            data.print("配送费：" + order.delivery_price, true);
            data.print("订单号：" + order.no, true);
            try
            {
                data.print("下单时间：" + order.create_time, true);
            }
            catch (Exception)
            {
            }

            data.printLine();
            List<OrderGoods> pros = order.product_list;
            data.print4Str("品名", "数/重", "单价", "小计");
            foreach (var pro in pros)
            {
                string proName = pro.product_name;
                string price = Format(pro.price);
                // Quantity and subtotal are built the same way as for ThirdOrDelivery items.
                string num1 = trim2str(DecimalUtils.Trim(pro.num, 5), 3) + "/" + pro.unit_name;
                string summary = Format(DecimalUtils.Trim(pro.num, 5) * DecimalUtils.Trim(pro.price, 2));
                data.print(proName, true);
                data.print4Str(" ", num1, price, summary);
            }
            data.printLine();

            data.setFontSize("大号");
            data.print2Str("合计：", Format(order.price));
            data.print2Str("实收：", Format(order.price));
            data.setFontSize("小号");
            var receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty())
            {
                data.printLine();
                data.Center(receiptBottomInfo, printer.spe, "小号");
            }
            int extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (extraFeedLineCount > 0)
            {
                data.feedLine(extraFeedLineCount);
            }

            if (GlobalSetting.Get().DeviceSetting.CutPaper)
            {
                data.paperCut();
            }
            return data.getPrintData();
        }

        /// <summary>
        /// Forwards to DecimalUtils.Trim2Str; both callers pass scale 3 for quantities.
        /// </summary>
        private static string trim2str(float price, int scale = 2)
        {
            return DecimalUtils.Trim2Str(price, scale);
        }
        // 格式化为保留2位的小数
        private static string Format(float price)
        {
            // This overload receives the float subtotal computed in the product loops.
            return DecimalUtils.Format(price);
        }

        private static string Format(string price)
        {
            // This overload handles string amounts and also forwards to DecimalUtils.Format.
            return DecimalUtils.Format(price);
        }
    }
}
