/*
 * Builds the row lists for two receipts: a hang-up (suspended) order ticket and a clear-cart
 * ticket for a list of cart items. Both methods fill a PrintData in the same order: shop header,
 * subtitle, column titles, then one block per product with its price notes. They finish with
 * totals, the staff number, an optional footer, feed lines and a paper cut, and return
 * PrintData.getPrintData(). Settings are read from ShopConfigUtils and GlobalSetting.DeviceSetting
 * at call time, so a changed setting affects the next ticket. Format prints the order's stored
 * price and a masked member block; ClearOrderFormat sums the product prices itself and has no
 * member block.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.module.order.model;
using Ride.module.order.model.hanguporder;
using Ride.module.setting;
using Ride.util;
using Ride.module.shop;
using Ride.module.member.model;

namespace Ride.hardware.printer
{
    /// <summary>
    /// 生成挂单小票格式
    /// </summary>
    public class TicketHangingOrderFormat
    {
        public static List<string[]> Format(HangupOrder order, Printer printer, string type = "挂单")
        {
            PrintData printData = new PrintData();
            string shopName = ShopConfigUtils.Get().GetShop().name;
            string title = ShopConfigUtils.Get().GetTicketTitleText();
            // The configured title is a template in which each literal "{$店名}" is replaced by the
            // shop name. For example, title "Welcome to {$店名}" with shop "A" gives "Welcome to A".
            // An empty title keeps the plain shop name.
            if (title.NotEmpty())
                shopName = Regex.Replace(title, "{\\$店名}", shopName);

            // With ReceiptPayableFontsize set, the shop name is printed in the large size and the
            // size is then set back to small, so only the header line is enlarged.
            if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize)
            {
                printData.setFontSize("大号");
                printData.Center(shopName, printer.spe, "大号");
                printData.setFontSize("小号");
            }
            else
            {
                printData.Center(shopName, printer.spe);
            } ;
            printData.print("\n");
            printData.Center(type, printer.spe, "小号");
            printData.print("挂单序号：" + order.hangup_no);
            printData.print("订单号：" + order.order_no);
            printData.print("挂单时间：" + order.DateTime);
            printData.printLine();
            // Copies order.pro_list so the loop works on its own list.
            List<OrderPro> proList = new List<OrderPro>(order.pro_list);
            printData.print4Str("品名", "数/重", "单价", "小计");
            //是单位数量，还是以下
            var Isunitformoney = ShopConfigUtils.Get().GetTicketIsShowProUnit();
            //总最优价格（折后会员价）
            float allPrice = 0;
            //总原价
            float allOriginPrice = 0;

            for (int i = 0; i < proList.Count; i++)
            {
                var pro = proList[i];
                float proPrice = pro.GetRealPrice();
                allPrice += proPrice;
                allOriginPrice += pro.GetTotalOriginalPrice();
                // Line numbers start at 1, a leading "*" marks a product with discounts, and the
                // barcode is appended. For example, the second item "Milk" with barcode 690 and a
                // discount prints as "*2.Milk/690".
                string name = (i + 1) + "." + pro.Name;
                if (pro.HasDiscounts())
                    name = "*" + name;

                string singlePrice = Format(pro.GetSingleRealPrice());
                // Quantity is trimmed at scale 3 rather than the price scale 2, so weights keep
                // three decimals. With the unit setting on, "/" plus the unit name is appended.
                string num_weight = trim2str(pro.Num, 3);
                if (Isunitformoney)
                    num_weight = num_weight + "/" + pro.UnitName;

                string proAllPrice = Format(proPrice);
                name = name + "/" + pro.Barcode;
                printData.print(name);

                //隐藏所有日销价和活动价
                if (pro.Type.Equals("散称") && ShopConfigUtils.Get().GetHideTicketRealPrice())
                {
                    // For bulk-weighed ("散称") items, when the shop hides real prices, the quantity
                    // and unit price become "一份" and "见标签". The subtotal column still shows the
                    // real amount.
                    num_weight = "一份";
                    singlePrice = "见标签";
                }

                printData.print4Str(" ", num_weight, singlePrice, proAllPrice);

                //打印折扣备注信息
                string description = "";
                float proOriginPrice = pro.GetTotalOriginalPrice();
                // The original-price note appears only when the real and original totals, both
                // trimmed to two decimals, differ by more than 0.001. Float noise below a cent
                // therefore prints no note.
                if (Math.Abs(DecimalUtils.Trim(proPrice, 2) - DecimalUtils.Trim(proOriginPrice, 2)) > 0.001)
                    description = description + "原价:" + trim2str(proOriginPrice, 2) + "、";
                // The discount rate is multiplied by 10 for the 折 form, so a rate of 0.85 is
                // printed from 8.5. This segment starts with a space.
                if (pro.IsDiscounted())
                    description = description + " " + trim2str(pro.GetDiscountRate() * 10, 2) + "折、";//描述+折扣
                if (pro.UseVipPrice())
                    description += "会员价、";
                // A gift replaces everything gathered so far with "赠送、", so a gift line shows only
                // that note.
                if (pro.IsGift)
                    description = "赠送、";
                // Every segment ends with "、" and Substring drops the last character. For example,
                // "会员价、" prints as "(会员价)" and "赠送、" as "(赠送)".
                if (!string.IsNullOrEmpty(description))
                    printData.print("(" + description.Substring(0, description.Length - 1) + ")\n");
                if (!string.IsNullOrEmpty(pro.Remark))
                    printData.print("(备注:" + pro.Remark + ")");
                if (pro.SaleStaff != null)
                {
                    printData.print("(导购员：" + pro.SaleStaff.name + ")");
                }
            }
            printData.printLine();


            // The total is order.price as stored on the hang-up order, not the per-product sum.
            // The piece count is the number of product lines, not the summed quantity.
            printData.print2Str("合计：", Format(order.price));
            printData.printLine();
            printData.print("件数：" + proList.Count);
            // The cashier number comes from the current staff at print time, not from the order.
            printData.print("收银员：" + ShopConfigUtils.Get().GetCurStaff().no);

            Member member = order.member;
            if (member != null)
            {
                printData.printLine();
                string memberName = member.name;
                // Names of three or more characters keep the first and last character with "*"
                // between them, e.g. "ABCD" becomes "A*D". A two-character name becomes "*" plus
                // its second character, and a one-character name prints as is.
                memberName = memberName.Length < 3 ? (memberName.Length == 2 ? "*" + memberName.Substring(1) : memberName) : memberName.Substring(0, 1) + "*" + memberName.Substring(memberName.Length - 1);
                string memberCard = member.vip_no;
                // Unless full card numbers are enabled, cards of 11 or more characters show the
                // first 3, then "****", then characters 7 to 10 (e.g. "12345678901" becomes
                // "123****8901"). Cards of 4 to 10 characters show the first 2 and last 2 around
                // "****" ("123456" becomes "12****56"). Shorter cards print unchanged.
                if (!GlobalSetting.Get().DeviceSetting.IsShowMemberCardNo)
                    memberCard = memberCard.Length >= 11 ? memberCard.Substring(0, 3) + "****" + memberCard.Substring(7, 4)
                        : memberCard.Length >= 4 ? memberCard.Substring(0, 2) + "****" + memberCard.Substring(memberCard.Length - 2, 2)
                            : memberCard;
                printData.print("会员：" + memberName + " 会员号：" + memberCard);
                printData.print("会员余额：" + member.wallet + " 会员积分：" + Format(member.bonus));
                // Bonus lines are printed only when the member carries a non-empty consume_bonus
                // or update_bonus string.
                if (!string.IsNullOrEmpty(member.consume_bonus))
                {
                    printData.print("本次消费积分:" + member.consume_bonus);
                }
                if (!string.IsNullOrEmpty(member.update_bonus))
                {
                    printData.print("本次消费获取积分:" + member.update_bonus);
                }
            }


            string receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty())
            {
                printData.printLine();
                printData.Center(receiptBottomInfo, printer.spe, "小号");
            }
            // Feed lines are added before the cut command, so the cut always follows any padding.
            int count = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (count > 0)
            {
                printData.feedLine(count);
            }
            //切纸
            if (GlobalSetting.Get().DeviceSetting.CutPaper)
            {
                printData.paperCut();
            }
            return printData.getPrintData();
        }

        /// <summary>
        /// The default scale of 2 suits prices; quantities pass 3.
        /// </summary>
        private static string trim2str(float price, int scale = 2)
        {
            return DecimalUtils.Trim2Str(price, scale);
        }

        /// <summary>
        /// Both Format overloads defer to DecimalUtils.Format, so float totals and string amounts
        /// print in the same form.
        /// </summary>
        private static string Format(float price)
        {
            return DecimalUtils.Format(price);
        }

        private static string Format(string price)
        {
            return DecimalUtils.Format(price);
        }

        /// <summary>
        /// Clear-cart ticket: same layout as Format, but headed "清空购物车" with the current time, no
        /// hang-up or order number, and no member section.
        /// </summary>
        public static List<string[]> ClearOrderFormat(List<OrderPro> list, Printer printer)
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
            } ;
            printData.print("\n");
            printData.Center("清空购物车", printer.spe, "小号");
            printData.print("清空时间：" + DateUtils.GetCurFormatDate());
            printData.printLine();
            // Works on a copy of the caller's list.
            List<OrderPro> proList = new List<OrderPro>(list);
            printData.print4Str("品名", "数/重", "单价", "小计");
            //是单位数量，还是以下
            var Isunitformoney = ShopConfigUtils.Get().GetTicketIsShowProUnit();
            //总最优价格（折后会员价）
            float allPrice = 0;
            //总原价
            float allOriginPrice = 0;

            for (int i = 0; i < proList.Count; i++)
            {
                var pro = proList[i];
                float proPrice = pro.GetRealPrice();
                allPrice += proPrice;
                allOriginPrice += pro.GetTotalOriginalPrice();
                string name = (i + 1) + "." + pro.Name;
                if (pro.HasDiscounts())
                    name = "*" + name;

                string singlePrice = Format(pro.GetSingleRealPrice());
                string num_weight = trim2str(pro.Num, 3);
                if (Isunitformoney)
                    num_weight = num_weight + "/" + pro.UnitName;

                string proAllPrice = Format(proPrice);
                name = name + "/" + pro.Barcode;
                printData.print(name);

                //隐藏所有日销价和活动价
                if (pro.Type.Equals("散称") && ShopConfigUtils.Get().GetHideTicketRealPrice())
                {
                    // Same bulk-item masking and price notes as in Format.
                    num_weight = "一份";
                    singlePrice = "见标签";
                }

                printData.print4Str(" ", num_weight, singlePrice, proAllPrice);

                //打印折扣备注信息
                string description = "";
                float proOriginPrice = pro.GetTotalOriginalPrice();
                if (Math.Abs(DecimalUtils.Trim(proPrice, 2) - DecimalUtils.Trim(proOriginPrice, 2)) > 0.001)
                    description = description + "原价:" + trim2str(proOriginPrice, 2) + "、";
                if (pro.IsDiscounted())
                    description = description + " " + trim2str(pro.GetDiscountRate() * 10, 2) + "折、";//描述+折扣
                if (pro.UseVipPrice())
                    description += "会员价、";
                if (pro.IsGift)
                    description = "赠送、";
                if (!string.IsNullOrEmpty(description))
                    printData.print("(" + description.Substring(0, description.Length - 1) + ")\n");
                if (!string.IsNullOrEmpty(pro.Remark))
                    printData.print("(备注:" + pro.Remark + ")");
                if (pro.SaleStaff != null)
                {
                    printData.print("(导购员：" + pro.SaleStaff.name + ")");
                }
            }
            printData.printLine();
            // Here the total is the sum of GetRealPrice over the listed items, because there is no
            // order price to print.
            printData.print2Str("合计：", Format(allPrice));
            printData.printLine();
            printData.print("件数：" + proList.Count);
            printData.print("收银员：" + ShopConfigUtils.Get().GetCurStaff().no);
            
            string receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty())
            {
                printData.printLine();
                printData.Center(receiptBottomInfo, printer.spe, "小号");
            }
            int count = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (count > 0)
            {
                printData.feedLine(count);
            }
            //切纸
            if (GlobalSetting.Get().DeviceSetting.CutPaper)
            {
                printData.paperCut();
            }
            return printData.getPrintData();
        }
    }
}
