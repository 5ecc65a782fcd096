/*
 * Builds the print commands for a points exchange receipt and returns them as the list of string
 * arrays produced by PrintData. The shop title, the order time and a two-line entry for each
 * exchanged item come first. These are followed by totals, an optional masked member block with
 * the points left after the exchange, the configured footer, extra feed lines and a paper cut.
 * Device settings decide the title size, card number masking, footer, feed count and cutting.
 */
using System;
using System.Collections.Generic;
using Ride.hardware.printer.util;
using Ride.module.member.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net.result;
using Ride.util;
using Ride.view.window;

namespace Ride.hardware.printer {
    public class ExchangeTicketFormat {
        public static List<string[]> ExchangeTicket(List<BonusSwitchPro> list, Member Member) {
            string printSpe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            var printData = new PrintData();
            string ticketTitle = ShopConfigUtils.Get().GetShop().name;
            var ticketTitleText = ShopConfigUtils.Get().GetTicketTitleText();
            // A configured title text has every {$店名} in it replaced with the shop name. Without
            // one, the shop name alone is the title.
            if(ticketTitleText.NotEmpty()) ticketTitle = System.Text.RegularExpressions.Regex.Replace(ticketTitleText, "{\\$店名}", ticketTitle);
            //标题
            if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize) {
                printData.setFontSize("大号");
                printData.Center(ticketTitle,printSpe, "大号");
                printData.setFontSize("小号");
            }else {
                printData.Center(ticketTitle,printSpe, "小号");
            }
            printData.print("\n", true);
            printData.print("下单时间：" + DateUtils.GetCurFormatDate(), true);
            printData.printLine();
            printData.print3Str("品名", "数量", "小计");
            // totalPay sums each item's points trimmed to 2 decimals, and num sums the exchanged
            // quantities. The 件数 line counts items instead.
            var totalPay = 0f;
            var num = 0f;
            for (var i = 0; i < list.Count; i++) {

                BonusSwitchPro product = list[i];
                string pricestr = product.NeedTotailBonus;
                totalPay += DecimalUtils.Trim(pricestr,2);
                num += product.exchangeNum;
                string productDesc = (i + 1) + "." + product.name + "/" + product.bar_code;
                var numstr = trim2str(product.exchangeNum,2);
                // Each item prints its index, name and barcode on one line, then its quantity and
                // points in the right-hand columns with the name column left blank.
                printData.print(productDesc, true);
                printData.print3Str(" ", numstr, pricestr);
            }
            printData.printLine();
            printData.print2Str("合计：", Format(totalPay));
            printData.printLine();
            printData.print("件数：" + Format(list.Count), true);
            printData.print("数量：" + num, true);
            printData.print("收银员：" + LoginWindow.staffid, true);
            if (Member != null) {
                printData.printLine();
                string member_name = Member.name;
                int nameLength = member_name.Length;
                // Member names are masked. A 2-character name keeps only the second character, so
                // AB becomes *B. Longer names keep the first and last, so ABCDE becomes A*E. A
                // single character is left unchanged.
                switch (nameLength) {
                    case 2:
                        member_name = "*" + member_name.Substring(1);
                        break;
                    default:
                        if (nameLength > 2) {
                            member_name = member_name.Substring(0, 1) + "*" + member_name.Substring(nameLength-1);
                        }
                        break;
                }
                string member_card_no = Member.vip_no;
                int cardNoLength = member_card_no.Length;
                // Unless full card numbers are shown, 11 or more characters keep the first 3 and
                // the characters at index 7 to 10, so 12345678901 becomes 123****8901. Numbers of
                // 4 to 10 characters keep the first and last 2, so 123456 becomes 12****56.
                // Shorter numbers stay whole.
                if (!GlobalSetting.Get().DeviceSetting.IsShowMemberCardNo) {
                    if (cardNoLength >= 11) {
                        member_card_no = member_card_no.Substring(0, 3) + "****" + member_card_no.Substring(7, 4);
                    } else {
                        member_card_no = cardNoLength < 4 ? member_card_no : member_card_no.Substring(0, 2) + "****" + member_card_no.Substring(cardNoLength - 2, 2);
                    }
                }
                printData.print("积分兑换：" + Format(totalPay), true);
                printData.print("会员：" + member_name + " 会员号：" + member_card_no, true);
                printData.print("上次积分：" + Format(Member.bonus), true);
                printData.print("本次兑换积分:" + Format(totalPay), true);
                // The remaining balance is Member.bonus minus this exchange's total, so
                // Member.bonus is treated as the balance before the exchange.
                printData.print("当前剩余积分:" + Format(Member.bonus - totalPay), true);
            }
            // 底部信息打印
            var receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty()) {
                printData.printLine();
                printData.Center(receiptBottomInfo, "", "小号");
            }
            //打印空行
            var feedNum = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            // Feed lines are added only for a positive count.
            if (feedNum > 0) {
                printData.feedLine(feedNum);
            }
            //if 打印开关是 切纸符 执行以下语句
            if (GlobalSetting.Get().DeviceSetting.CutPaper) {
                printData.paperCut();
            }
            return printData.getPrintData();
        }

        private static string trim2str(float bonus, int scale=2) {
            return DecimalUtils.Trim2Str(bonus,scale);
        }
        private static string Format(float bonus) {
            return DecimalUtils.Format(bonus);
        }
     
    }
}
