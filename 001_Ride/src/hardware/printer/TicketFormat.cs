/*
 * Builds the plain-text receipts sent to the printer for four cases: counter retail orders, online
 * orders, refunds described by a string map, and member points adjustments. Each public method
 * reads the paper width from the argument or from the device setting and creates a fresh
 * TextFormatUtil. It then alternates between adding lines to a StringBuilder directly and queuing
 * columns with addLineElement, whose finished row endLine hands back for appending. Shop config,
 * global device settings and local data decide which optional lines appear, and every method ends
 * with the same two configurable footer texts. The private helpers at the end delegate number
 * formatting to DecimalUtils and decide when two order lines can be merged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.module.setting;
using Ride.util;
using Ride.view.window;

namespace Ride.hardware.printer
{
    /// <summary>
    /// Stateless: every call builds its own formatter and builder, so calls for different orders
    /// share nothing beyond the global settings they read.
    /// </summary>
    public static class TicketFormat
    {

        #region 前台零售及会员
        //格式化小票

        /// <summary>
        /// 格式化前台零售订单
        /// </summary>
        public static String Format(Order order, String spe = "", Printer printer = null)
        {
            if (string.IsNullOrEmpty(spe)) spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            var txt = new TextFormatUtil(spe);
            // Only the exact string "80mm" selects the narrower price columns below; any other
            // width, including an empty configured one, uses the wider layout.
            var b = spe.Equals("80mm");
            var sb = new StringBuilder();
            sb.Append("\n");
            var shopName = ShopConfigUtils.Get().GetShop().name;

            #region 前台零售(小票配置)
            var ticketTitleText = ShopConfigUtils.Get().GetTicketTitleText();
            if (ticketTitleText.NotEmpty())
            {
                // The pattern matches the literal placeholder "{$店名}" ("{" is not a quantifier
                // here and "$" is escaped), so a title such as "欢迎{$店名}" with shop "A" becomes
                // "欢迎A"; a title without the placeholder replaces the shop name entirely.
                shopName = Regex.Replace(ticketTitleText, "{\\$店名}", shopName);
            }
            #endregion

            sb.AppendLine(txt.Center(shopName));
            var no = order.getNo();
            var _4No = "#" + no.Substring(no.Length - 4);
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                sb.AppendLine(txt.Center("练习模式订单"));
            }
            sb.Append("订单号：" + no + "\n");
            // If the finish time cannot be parsed or formatted, the exception is swallowed and the
            // ticket simply has no order-time line.
            try
            {
                sb.Append("下单时间：" + DateUtils.FormatDate(order.finish_time, true).ToString("yyyy-MM-dd HH:mm:ss") + "\n");
            }
            catch (Exception)
            {

            }
            // Each WriteLine is paired with an endLine call so whatever the formatter queued is
            // emitted before the next section starts.
            txt.WriteLine();
            sb.Append(txt.endLine());
            // A new list over the same OrderPro objects; merging below works on copies so the
            // order's own lines are not changed.
            var ls = new List<OrderPro>(order.pro_list);
            var ls2 = new List<OrderPro>();

            // A locally stored choice of what to append after each product name: "bar_code"
            // appends the barcode, "serialnum" the product number, anything else nothing.
            var proSuffix = LocalData.Get("TICKET_PRO_SUFFIX", "");
            var top = "品名";
            // Column weights are chosen so the header and the item rows span the same total: for
            // 80mm 4.5+2+2+2 = 10.5 and 6.5+2+2 = 10.5; otherwise 4.5+2+3+3 = 12.5 and 6.5+3+3 =
            // 12.5.
            var w = b ? 2f : 3f;

            txt.addLineElement(top, 4.5f).addLineElement("数/重", 2f, 2)
                .addLineElement("单价", w, 2)
                .addLineElement("小计", w, 2);
            sb.Append(txt.endLine());

            var mergedPros = new List<OrderPro>();

            #region 商品明细小票(累加相同商品)
            // When enabled, lines with the same barcode and the same pricing are printed as one
            // line with summed quantity.
            bool isAccumulated = ShopConfigUtils.Get().GetCommonGoodsAccumulatedPrinted();
            if (isAccumulated)
            {
                foreach (var pro in ls)
                {
                    // The first line, lines without a barcode and weighed goods ("散称") are never
                    // merged and always get their own entry.
                    if (mergedPros.Count > 0 && pro.Barcode.NotEmpty() && !pro.Type.Equals("散称"))
                    {
                        var AccSame = true;
                        // Only earlier entries with the same barcode are candidates, and the
                        // static Equals below must also agree on gift flag, price, single real
                        // price, discount rate and member-price use. Example: two lines of barcode
                        // 123 with quantities 1 and 2 at the same price become one line with
                        // quantity 3; if one of them is a gift they stay separate.
                        foreach (var merged in mergedPros.Where(merged => merged.Barcode.NotEmpty() && merged.Barcode.Equals(pro.Barcode)))
                        {
                            if (!Equals(merged, pro))
                            {
                                continue;
                            }

                            // Adds the quantity onto the copy in mergedPros. The copies are made
                            // with pro.Copy(), so the lines in order.pro_list are meant to stay as
                            // they were.
                            merged.Num += pro.Num;
                            AccSame = false;
                            break;
                        }

                        // No matching candidate was found, so this line starts a new merged entry.
                        if (AccSame) mergedPros.Add(pro.Copy());
                    }
                    else
                    {
                        mergedPros.Add(pro.Copy());
                    }
                }
            }
            #endregion

            // Every later step, including the item count, uses ls2, so merging also lowers the
            // printed number of lines.
            ls2 = isAccumulated ? new List<OrderPro>(mergedPros) : ls;
            var price = 0f;
            for (var i = 0; i < ls2.Count; i++)
            {
                var pro = ls2[i];
                // price accumulates the discounted line totals and becomes the goods total that
                // all the summary comparisons below use.
                var realPrice = pro.GetRealPrice();              //  商品实价(折扣后)
                price += realPrice;
                // Lines are numbered from 1 and a leading "*" marks any line with discounts, e.g.
                // the second line "可乐" with a discount prints as "*2.可乐", or "*2.可乐/123" when the
                // barcode suffix is on.
                var proname = (i + 1) + "." + pro.Name;

                if (pro.HasDiscounts())
                {
                    proname = "*" + proname;
                }
                var proprice = Format(pro.GetSingleRealPrice()); //  单价，不包含整单折扣
                // Quantity is trimmed to 3 decimals and joined with the unit name.
                var pronum = trim2str(pro.Num, 3) + "/" + pro.UnitName;//数量
                switch (proSuffix)
                {
                    case "bar_code":
                        if (!string.IsNullOrEmpty(pro.Barcode))
                        {
                            proname += "/" + pro.Barcode;
                        }
                        break;
                    case "serialnum":
                        if (!string.IsNullOrEmpty(pro.No))
                        {
                            proname += "/" + pro.No;
                        }
                        break;
                }

                sb.Append(proname + "\n");

                if (pro.Type.Equals("散称"))
                {
                    // With the hide-price setting, weighed goods show "一份" and "见标签" in place of
                    // weight and unit price; the line subtotal is still printed.
                    if (ShopConfigUtils.Get().GetHideTicketRealPrice())
                    {
                        pronum = "一份";
                        proprice = "见标签";
                    }
                }

                txt.addLineElement(pronum, 6.5f, 2)
                    .addLineElement(proprice, w, 2)
                    .addLineElement(Format(realPrice), w, 2);
                sb.Append(txt.endLine());

                var yj = ""; //原价
                var originalPrice = pro.GetTotalOriginalPrice();
                // Both values are trimmed to 2 decimals before comparing, so differences below a
                // cent never produce an original-price note.
                if (Math.Abs(DecimalUtils.Trim(realPrice, 2) - DecimalUtils.Trim(originalPrice, 2)) > 0.001)
                    yj = yj + "原价:" + trim2str(originalPrice, 2) + "、";
                if (pro.UseVipPrice())
                    yj = yj + "会员价、";
                // A gift replaces any notes gathered above rather than adding to them.
                if (pro.IsGift)
                    yj = "赠送、";
                if (!string.IsNullOrEmpty(yj))
                    sb.Append("(" + yj.Substring(0, yj.Length - 1) + "）\n");
                if (!string.IsNullOrEmpty(pro.Remark))
                    sb.Append("(备注:" + pro.Remark + ")\n");
                if (pro.SaleStaff != null)
                    sb.Append("(导购员：" + pro.SaleStaff.name + ")\n");
            }
            txt.WriteLine();
            sb.Append(txt.endLine());

            //计算优惠
            var payPriceTotal = 0f;  // 实收总计
            var discountTotal = 0f;   // 优惠 
            var eraseTotal = 0f;// 零抹
            foreach (PayMethod method in order.pay_list)
            {
                // Entries of type "支付" are tender and count as money received. Every other type is
                // treated as a discount and added to discountTotal.
                if (method.type.Equals("支付"))
                {
                    payPriceTotal += method.price;
                }
                else
                {
                    discountTotal += method.price;

                    if (method.name.Equals("抹零"))
                    {
                        eraseTotal += method.price;
                    }
                }

            }
            var changePrice = order.change_price; //找零
            // Change and saved change are added back so payPriceTotal reflects the amount handed
            // over, not the amount kept.
            if (changePrice > 0)
            {
                payPriceTotal += changePrice;
            }
            var saveprice = order.save_price;//存零
            if (saveprice > 0)
            {
                payPriceTotal += saveprice;
            }
            payPriceTotal = DecimalUtils.Trim(payPriceTotal, 2);

            //实价合计
            if (ShopConfigUtils.Get().GetTicketIsDisplaytotalPrice())
            {
                // The original total rebuilds the pre-discount sum by adding discounts back while
                // leaving out rounding-off (抹零). Example: price 100, discounts 10 of which 0.5 is
                // 抹零 gives 109.5.
                txt.addLineElement("原价合计：", 1f)
                    .addLineElement(Format(price + discountTotal - eraseTotal), 1f, 2);
                sb.Append(txt.endLine());
            }

            txt.addLineElement("实价合计：", 1f)
                .addLineElement(Format(price), 1f, 2);
            sb.Append(txt.endLine());
            //优惠
            if (discountTotal != 0)
            {
                txt.addLineElement("总计优惠：", 1f).addLineElement(Format(discountTotal), 1f, 2);
                sb.Append(txt.endLine());
            }

            // The tendered amount gets its own column row only when it differs from the goods
            // total by more than 0.01, for instance when change was given.
            if (Math.Abs(price - payPriceTotal) > 0.01)
            {
                txt.addLineElement("实收：", 1f)
                    .addLineElement(Format(payPriceTotal), 1f, 2);
                sb.Append(txt.endLine());
            }

            if (changePrice > 0)
            {
                txt.addLineElement("找零：", 1f)
                    .addLineElement(Format(changePrice), 1f, 2);
                sb.Append(txt.endLine());
            }
            if (saveprice > 0)
            {
                txt.addLineElement("存零：", 1f)
                    .addLineElement(Format(saveprice), 1f, 2);
                sb.Append(txt.endLine());
            }
            txt.WriteLine();
            sb.Append(txt.endLine());
            // This is the number of printed lines, not the summed quantity; the optional line
            // below shows the quantity total.
            sb.Append("件数：" + ls2.Count + "\n");

            if (ShopConfigUtils.Get().GetTicketIsDisplaytotalnum())
                sb.Append($"订单商品总数量：{order.getProSum()}\n");

            if (order.sale_staff != null)
                sb.Append("销售员：" + order.sale_staff.no + "\n");
            if (order.staff != null) sb.Append("收银员：" + order.staff.no + "\n");
            // When the amount handed over matches the goods total, it is printed here as a plain
            // line instead of in the totals block.
            if (Math.Abs(price - payPriceTotal) < 0.001)
            {
                sb.Append("实收：" + Format(payPriceTotal) + "\n");
            }

            // Discount entries are listed individually; points redemption also shows how many
            // points it used.
            foreach (PayMethod payMethod in order.pay_list
                .Where(payMethod => payMethod.type.Equals("优惠")))
            {
                if (payMethod.name.Equals("积分换购"))
                {
                    var deductBonus = DecimalExtensions.Format(payMethod.deduct_bonus);
                    sb.Append(payMethod.name + ":" + Format(payMethod.price) + "(消费积分:" + deductBonus + ")\n");
                }
                else
                {
                    sb.Append(payMethod.name + ":" + Format(payMethod.price) + "\n");
                }
            }

            // Tender entries are printed in pay_list order; member-balance payments get the masked
            // card number before their amount.
            foreach (PayMethod payMethod in order.pay_list)
            {
                if (payMethod.type.Equals("支付"))
                {
                    if (payMethod.name.EqualsAnyOne(
                        new[] { "余额支付", "会员赠送余额支付" }))
                    {
                        var card_no = payMethod.card_no;
                        // Masks the middle of the card number by length. Examples: "12345" gives
                        // "12****45", "12345678" gives "12****78", "13812345678" gives
                        // "138****5678"; lengths 0 and 1 stay as they are, and the default case
                        // keeps only characters 0–2 and 7–10 whatever the length beyond 11.
                        switch (card_no.Length)
                        {
                            case 0:
                            case 1:
                                break;
                            case 2:
                                card_no = card_no.Substring(0, 1) + "****";
                                break;
                            case 3:
                                card_no = card_no.Substring(0, 2) + "****";
                                break;
                            case 4:
                                card_no = card_no.Substring(0, 2) + "****" + card_no.Substring(3, 1);
                                break;
                            case 5:
                                card_no = card_no.Substring(0, 2) + "****" + card_no.Substring(3, 2);
                                break;
                            case 6:
                                card_no = card_no.Substring(0, 2) + "****" + card_no.Substring(4, 2);
                                break;
                            case 7:
                                card_no = card_no.Substring(0, 2) + "****" + card_no.Substring(5, 2);
                                break;
                            case 8:
                                card_no = card_no.Substring(0, 2) + "****" + card_no.Substring(6, 2);
                                break;
                            case 9:
                                card_no = card_no.Substring(0, 3) + "****" + card_no.Substring(7, 2);
                                break;
                            case 10:
                                card_no = card_no.Substring(0, 3) + "****" + card_no.Substring(7, 3);
                                break;
                            default:
                                card_no = card_no.Substring(0, 3) + "****" + card_no.Substring(7, 4);
                                break;
                        }

                        sb.Append("会员号:" + card_no + "\n");
                    }
                    sb.Append(payMethod.name + ":" + Format(payMethod.price) + "\n");

                    // Wallet-style payments also print their transaction number when one is
                    // present.
                    if (payMethod.name.EqualsAnyOne(new[] {"微信支付", "支付宝支付"}) && payMethod.first_no.NotEmpty())
                        sb.Append("交易号:" + payMethod.first_no + "\n");
                }

                var Name = payMethod.Name;
                // Shopping card balance text is printed for these names regardless of the entry's
                // type.
                if ((Name.Equals("购物卡") || Name.Equals("购物卡赠送金"))
                    && !string.IsNullOrEmpty(payMethod.balance))
                {
                    sb.Append(payMethod.balance + "\n");
                }
            }

            Member member = order.member;
            if (member != null)
            {
                txt.WriteLine();
                sb.Append(txt.endLine());
                var memberName = member.name;
                var name_size = memberName.Length;
                // Name masking keeps the first and last character: "张三" becomes "*三", "张三丰"
                // becomes "张*丰", "欧阳娜娜" becomes "欧*娜"; one-character names are left unchanged.
                memberName = name_size switch
                {
                    2 => "*" + memberName.Substring(1),
                    _ when name_size >= 3 => memberName.Substring(0, 1) + "*" + memberName.Substring(name_size - 1),
                    _ => memberName
                };
                var memberNo = member.vip_no;
                var vip_no_len = memberNo.Length;
                // Unless the device is set to show full card numbers: 11 or more characters keep
                // the first 3 and characters 7–10 (e.g. "13812345678" to "138****5678"), 4 to 10
                // keep the first and last 2 ("123456" to "12****56"), shorter numbers print
                // unmasked.
                if (!GlobalSetting.Get().DeviceSetting.IsShowMemberCardNo)
                    memberNo = vip_no_len switch
                    {
                        >= 11 => memberNo.Substring(0, 3) + "****" + memberNo.Substring(7, 4),
                        >= 4 => memberNo.Substring(0, 2) + "****" + memberNo.Substring(vip_no_len - 2, 2),
                        _ => memberNo
                    };

                sb.Append("会员：" + memberName + " 会员号：" + memberNo + "\n");
                sb.Append("会员余额：" + member.wallet +
                          " 会员积分：" + Format(member.bonus) + "\n");
                // Points lines are printed only when the member record carries those values as
                // non-empty strings.
                if (!string.IsNullOrEmpty(member.consume_bonus))
                {
                    //消费积分
                    sb.Append("本次消费积分:" + member.consume_bonus + "\n");
                }

                if (!string.IsNullOrEmpty(member.update_bonus))
                {
                    //获取的积分
                    sb.Append("本次消费获取积分:" + member.update_bonus + "\n");
                }

            }

            // The shop's bottom text and the device's bottom text are both printed when set, shop
            // text first.
            var printConfig = ShopConfigUtils.Get().GetShopConfig()?.print_config;
            if (printConfig != null)
            {
                #region 前台零售(小票配置)
                if (!string.IsNullOrEmpty(printConfig.ticket_bottom_text))
                {
                    sb.Append(txt.Center(printConfig.ticket_bottom_text));
                }
                #endregion
            }
            var receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty()) sb.AppendLine(txt.Center(receiptBottomInfo));
            return sb.ToString();
        }

        #endregion

        #region 线上订单
        /// <summary>
        /// Builds an online-order ticket from order.prolist and order.paymethod_list. Unlike
        /// Format, lines are never merged, the price total printed is the order's own
        /// original_price, and points come from order.tiket_info.
        /// </summary>
        public static String FormatOnlineOrder(OnlineOrder order, bool isReprint = false, String spe = "",
            Printer printer = null)
        {
            if (string.IsNullOrEmpty(spe)) spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            var b = spe.Equals("80mm");
            var sb = new StringBuilder();

            var scaleBrand = GlobalSetting.Get().DeviceSetting.ScaleBrand;
            // The shop name is printed only for the two listed scale brands; for any other brand
            // the header is just an empty centred line or the refund mark.
            var shopName = scaleBrand.EqualsAnyOne(new[] { "中科英泰", "托利多" }) ? ShopConfigUtils.Get().GetShop().name : "";
            var txt = new TextFormatUtil(spe);
            if (order.IsRefundOrder) shopName += "(退货单)";
            shopName = txt.Center(shopName);
            // The reprint mark also depends on the same brand check, so a reprint on other brands
            // looks identical to the first print.
            if (isReprint.Equals(true) && scaleBrand.EqualsAnyOne(new[] { "中科英泰", "托利多" })) sb.Append("重打单\n");
            sb.Append(shopName + "\n");
            sb.Append("订单号：" + order.no + "\n");
            if (!string.IsNullOrEmpty(order.relation_no)) sb.Append("关联单号：" + order.relation_no + "\n");
            try
            {
                sb.AppendLine("下单时间：" + order.create_time);
            }
            catch (Exception)
            {

            }

            txt.WriteLine();
            sb.Append(txt.endLine());
            var ls = new List<Product>(order.prolist);

            var proSuffix = LocalData.Get("TICKET_PRO_SUFFIX", "");
            var top = "品名";
            var w = b ? 2f : 3f;

            txt.addLineElement(top, 4.5f).addLineElement("数/重", 2f, 2)
                .addLineElement("单价", w, 2)
                .addLineElement("小计", w, 2);
            sb.Append(txt.endLine());

            // Goods total of the lines, which the two "实收" checks below compare with.
            float price = 0;
            foreach (Product pro in ls)
            {
                var proname = pro.name;
                // Quantity is trimmed to 2 decimals before being turned into text, and the line
                // total is computed from that text and the formatted unit price. Example: unit
                // price 3.5 and quantity 2 give 7.
                var num = trim2str(DecimalUtils.Trim(pro.num, 2), 6);
                var pronum = num + "/" + pro.unit_name; //数量
                var proprice = Format(pro.price);
                var realPrice =
                    DecimalUtils.Trim(
                        (double)(DecimalUtils.Trim(proprice, 2) * DecimalUtils.Trim(num, 3)),
                        6);
                // A non-empty receivable amount from the order overrides the computed total, so
                // discounts applied on the server show up in the subtotal column.
                realPrice = pro.total_receivable_amount.NotEmpty()
                    ? DecimalUtils.Trim(pro.total_receivable_amount, 2)
                    : realPrice;
                price += realPrice;
                switch (proSuffix)
                {
                    case "bar_code":
                        if (!string.IsNullOrEmpty(pro.bar_code))
                        {
                            proname += "/" + pro.bar_code;
                        }

                        break;
                    case "serialnum":
                        if (!string.IsNullOrEmpty(pro.serial_num))
                        {
                            proname += "/" + pro.serial_num;
                        }
                        break;
                    default:
                        break;
                }

                sb.Append(proname + "\n");

                if (pro.type.Equals("散称"))
                {
                    if (ShopConfigUtils.Get().GetHideTicketRealPrice())
                    {
                        pronum = "一份";
                        proprice = "见标签";
                    }
                }

                txt.addLineElement(pronum, 6.5f, 2)
                    .addLineElement(proprice, w, 2)
                    .addLineElement(Format(realPrice), w, 2);
                sb.Append(txt.endLine());
                if (!string.IsNullOrEmpty(pro.remark))
                    sb.Append("(备注:" + pro.remark + "）\n");


            }
            txt.WriteLine();
            sb.Append(txt.endLine());

            //计算优惠
            var payPriceTotal = 0f;  // 实收总计
            var discountTotal = 0f;   // 优惠
            var eraseTotal = 0f;// 零抹
            var paywayList = order.paymethod_list;
            // A missing payment list leaves all three totals at zero, which also skips the
            // discount and payment listings further down.
            if (paywayList != null)
            {
                foreach (PayMethod method in paywayList)
                {
                    if (method.type.Equals("支付"))
                    {
                        payPriceTotal += method.price;
                    }
                    else
                    {
                        discountTotal += method.price;
                        if (method.name.Equals("抹零"))
                        {
                            eraseTotal += method.price;
                        }
                    }
                }

            }

            payPriceTotal = DecimalUtils.Trim(payPriceTotal, 2);

            //实价合计
            txt.addLineElement("实价合计：", 1f).addLineElement(Format(order.original_price), 1f, 2);
            sb.Append(txt.endLine());

            var changePrice = DecimalUtils.Trim(order.change_price, 2); //找零
            if (changePrice > 0)
            {
                payPriceTotal = DecimalUtils.Trim(payPriceTotal + changePrice, 2);
            }

            if (discountTotal != 0)
            {
                txt.addLineElement("总计优惠：", 1f).addLineElement(Format(discountTotal), 1f, 2);
                sb.Append(txt.endLine());
            }

            // Both floats are converted to decimal before comparing, so this is an exact match on
            // the converted values rather than a tolerance check as in Format.
            if ((decimal)price != (decimal)payPriceTotal)
            {
                txt.addLineElement("实收：", 1f)
                    .addLineElement(Format(payPriceTotal), 1f, 2);
                sb.Append(txt.endLine());
            }

            if (changePrice > 0)
            {
                txt.addLineElement("找零：", 1f)
                    .addLineElement(Format(changePrice), 1f, 2);
                sb.Append(txt.endLine());
            }

            txt.WriteLine();
            sb.Append(txt.endLine());
            sb.Append("件数：" + ls.Count + "\n");
            if (order.staff_no != null)
            {
                sb.Append("收银员：" + order.staff_no + "\n");
            }

            // Exactly one of this line and the "实收" row above is printed, because both use the
            // same comparison with opposite outcomes.
            if ((decimal)price == (decimal)payPriceTotal)
            {
                sb.Append("实收：" + Format(payPriceTotal) + "\n");
            }
            if (!TextUtils.isEmpty(order.remark)) sb.Append("备注:" + order.remark);


            if (paywayList != null)
            {
                foreach (PayMethod payMethod in paywayList.Where(payMethod => payMethod.type.Equals("优惠")))
                {
                    if (payMethod.name.Equals("积分换购"))
                    {
                        var deductBonus = DecimalExtensions.Format(payMethod.deduct_bonus);
                        sb.Append(payMethod.name + ":" + Format(payMethod.price) + "(消费积分:" + deductBonus + ")\n");
                    }
                    else
                    {
                        sb.Append(payMethod.name + ":" + Format(payMethod.price) + "\n");
                    }
                }
                foreach (PayMethod payMethod in paywayList)
                {
                    // Only tender entries are printed here; the discount entries were already
                    // listed in the loop above.
                    if (payMethod.type.Equals("支付"))
                    {
                        sb.Append(payMethod.name + ":" + Format(payMethod.price) + "\n");
                    }

                    var Name = payMethod.Name;
                    if ((Name.Equals("购物卡") || Name.Equals("购物卡赠送金"))
                        && !string.IsNullOrEmpty(payMethod.balance))
                    {
                        sb.Append(payMethod.balance + "\n");
                    }
                }

            }

            #region 会员信息打印
            Member member = order.member;
            if (member != null)
            {
                txt.WriteLine();

                sb.Append(txt.endLine());
                var member_Name = member.name;
                var name_size = member_Name.Length;
                member_Name = name_size switch
                {
                    2 => "*" + member_Name.Substring(1),
                    _ when name_size >= 3 => member_Name.Substring(0, 1) + "*" + member_Name.Substring(name_size - 1),
                    _ => member_Name
                };
                var memberNo = member.vip_no;
                var vip_no_len = memberNo.Length;
                if (!GlobalSetting.Get().DeviceSetting.IsShowMemberCardNo)
                    memberNo = vip_no_len switch
                    {
                        >= 11 => memberNo.Substring(0, 3) + "****" + memberNo.Substring(7, 4),
                        >= 4 => memberNo.Substring(0, 2) + "****" + memberNo.Substring(vip_no_len - 2, 2),
                        _ => memberNo
                    };

                sb.Append("会员：" + member_Name + " 会员号：" + memberNo + "\n");
                sb.Append("会员余额：" + member.wallet + " 会员积分：" + Format(member.bonus) + "\n");
                var tiketInfo = order.tiket_info;
                if (tiketInfo != null)
                {
                    var consume_bonus = tiketInfo.consume_bonus;
                    // A negative consume_bonus is printed under the "退还积分" label, with its minus
                    // sign kept, instead of as consumed points.
                    if (consume_bonus >= 0)
                    {
                        //消费积分
                        sb.Append("本次消费积分:" + consume_bonus + "\n");
                    }
                    else
                    {
                        //退还积分
                        sb.Append("退还积分:" + consume_bonus + "\n");
                    }
                    // Invariant culture keeps the number's formatting independent of the machine's
                    // regional settings.
                    var update_bonus = tiketInfo.update_bonus.ToString(CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(update_bonus))
                    {
                        //获取的积分
                        sb.Append("本次消费获取积分:" + update_bonus + "\n");
                    }
                }

            }
            #endregion

            var printConfig = ShopConfigUtils.Get().GetShopConfig()?.print_config;
            if (printConfig != null)
            {
                #region 前台零售(小票配置)
                if (!string.IsNullOrEmpty(printConfig.ticket_bottom_text))
                {
                    sb.Append(txt.Center(printConfig.ticket_bottom_text));
                }
                #endregion
            }

            var receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty()) sb.Append(txt.Center(receiptBottomInfo));
            return sb.ToString();
        }
        #endregion

        #region 退货小票
        /// <summary>
        /// Builds a refund ticket from a string map: "refund_no", "no" and "create_time" give the
        /// header, and "refund_proList" and "refund_payList" hold JSON arrays of refunded goods and
        /// refunded payments.
        /// </summary>
        public static String FormatTQRefunOrder(Map<string, string> map, bool isReprint = false, String spe = "",
           Printer printer = null)
        {
            if (string.IsNullOrEmpty(spe)) spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            var b = spe.Equals("80mm");
            var sb = new StringBuilder();

            var shopName = "";
            var txt = new TextFormatUtil(spe);
            // Refund tickets never print the shop name; the header is only the centred refund
            // mark.
            shopName += "(退货单)";
            shopName = txt.Center(shopName);
            sb.Append(shopName + "\n");
            sb.Append("订单号：" + map.Get("refund_no") + "\n");
            if (!string.IsNullOrEmpty(map.Get("no"))) sb.Append("关联单号：" + map.Get("no") + "\n");
            try
            {
                sb.AppendLine("下单时间：" + map.Get("create_time"));
            }
            catch (Exception)
            {

            }

            txt.WriteLine();
            sb.Append(txt.endLine());
            string proList = map.Get("refund_proList");
            var ls = JsonUtils.FromJson<List<RefundGoods>>(proList, false);
            var w = b ? 2f : 3f;
            txt.addLineElement("品名", 4.5f).addLineElement("数/重", 2f, 2)
                .addLineElement("单价", w, 2)
                .addLineElement("小计", w, 2);
            sb.Append(txt.endLine());

            foreach (RefundGoods pro in ls)
            {
                var proname = pro.Name;
                // The quantity's sign is flipped before display, and the line total is the
                // formatted unit price times that displayed quantity, trimmed to 6 decimals.
                var num = trim2str(DecimalUtils.Trim(-pro.num, 2), 6);
                var pronum = num + "/" + pro.unit_name;//数量
                var proprice = Format(pro.price);
                var realPrice =
                    DecimalUtils.Trim(
                        (double)(DecimalUtils.Trim(proprice, 2) * DecimalUtils.Trim(num, 6)),
                        6);

                // The barcode suffix is always added here, ignoring the TICKET_PRO_SUFFIX choice
                // the other tickets use.
                if (!string.IsNullOrEmpty(pro.bar_code))
                {
                    proname += "/" + pro.bar_code;
                }
                sb.Append(proname + "\n");

                if (pro.type.Equals("散称"))
                {
                    if (ShopConfigUtils.Get().GetHideTicketRealPrice())
                    {
                        pronum = "一份";
                        proprice = "见标签";
                    }
                }

                txt.addLineElement(pronum, 6.5f, 2)
                    .addLineElement(proprice, w, 2)
                    .addLineElement(Format(realPrice), w, 2);
                sb.Append(txt.endLine());
                // Every refunded line carries the same fixed refund remark.
                sb.Append($"(备注:退货）\n");
            }
            txt.WriteLine();
            sb.Append(txt.endLine());


            var refundPaidTotal = 0f;   // 退款实付合计

            string refund_payList = map.Get("refund_payList");
            var paywayList = JsonUtils.FromJson<List<RefundPay>>(refund_payList, false);

            if (paywayList != null)
                refundPaidTotal += paywayList.Where(method => method.type.Equals("支付")).Sum(method => method.refund_price);

            txt.addLineElement("合计：", 1f)
                .addLineElement(Format(-refundPaidTotal), 1f, 2);
            sb.Append(txt.endLine());
            txt.WriteLine();
            sb.Append(txt.endLine());
            sb.Append("件数：" + ls.Count + "\n");

            // The cashier comes from the logged-in staff id instead of from the order data.
            if (LoginWindow.staffid != null) sb.Append("收银员：" + LoginWindow.staffid + "\n");

            if (paywayList != null)
            {
                foreach (RefundPay payMethod in paywayList.Where(payMethod => payMethod.type.Equals("支付")))
                {
                    // Each refunded payment is shown negated, matching the negated total above.
                    sb.Append(payMethod.name + ":" + Format(-payMethod.refund_price) + "\n");
                }
            }

            var printConfig = ShopConfigUtils.Get().GetShopConfig()?.print_config;
            if (printConfig != null)
            {
                #region 前台零售(小票配置)
                if (!string.IsNullOrEmpty(printConfig.ticket_bottom_text))
                {
                    sb.Append(txt.Center(printConfig.ticket_bottom_text));
                }
                #endregion
            }

            var receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty()) sb.Append(txt.Center(receiptBottomInfo));
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Builds a member points adjustment ticket: header, current time, masked member name and
        /// card number, balance, points, the change passed in as text and an optional remark. The
        /// paper width always comes from the device setting.
        /// </summary>
        public static string BounsAddAndSubtracFormat(Member member, string remark, string changeBouns)
        {
            var spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            var sb = new StringBuilder();
            var txt = new TextFormatUtil(spe);

            #region 前台零售(小票配置)

            String shopName = ShopConfigUtils.Get().GetShop().name;
            var ticketTitleText = ShopConfigUtils.Get().GetTicketTitleText();
            if (ticketTitleText.NotEmpty())
            {
                shopName = Regex.Replace(ticketTitleText, "{\\$店名}", shopName);
            }
            // The title placeholder is handled exactly as in Format before centring.
            shopName = txt.Center(shopName);
            #endregion

            sb.Append(shopName + "\n");
            // Three empty lines separate the header from the body on this ticket only.
            sb.Append("\n");
            sb.Append("\n");
            sb.Append("\n");
            sb.AppendLine("下单时间：" + DateUtils.GetCurFormatDate());
            txt.WriteLine();
            sb.Append(txt.endLine());
            //会员姓名隐藏后两位开始
            var memberName = member.name;
            var name_size = memberName.Length;
            memberName = name_size switch
            {
                2 => "*" + memberName.Substring(1),
                _ when name_size >= 3 => memberName.Substring(0, 1) + "*" + memberName.Substring(name_size - 1),
                _ => memberName
            };
            //会员姓名隐藏后两位结束

            var memberNo = member.vip_no;
            var vip_no_len = memberNo.Length;
            if (!GlobalSetting.Get().DeviceSetting.IsShowMemberCardNo)
                memberNo = vip_no_len switch
                {
                    >= 11 => memberNo.Substring(0, 3) + "****" + memberNo.Substring(7, 4),
                    >= 4 => memberNo.Substring(0, 2) + "****" + memberNo.Substring(vip_no_len - 2, 2),
                    _ => memberNo
                };
                sb.Append("会员姓名：" + memberName + "\n");
                sb.Append("会员号：" + memberNo + "\n");
                sb.Append("会员余额：" + member.wallet + "\n");
                sb.Append("会员积分：" + Format(member.bonus) + "\n");
                // changeBouns is printed as given, with no number formatting.
                sb.Append("本次变动积分:" + changeBouns + "\n");
            if (remark.NotEmpty()) sb.Append("备注:" + remark + "\n");

            txt.WriteLine();
            sb.Append(txt.endLine());

            if (LoginWindow.staffid != null) sb.Append("收银员：" + LoginWindow.staffid + "\n");

            var printConfig = ShopConfigUtils.Get().GetShopConfig()?.print_config;
            if (printConfig != null)
            {
                #region 前台零售(小票配置)
                if (!string.IsNullOrEmpty(printConfig.ticket_bottom_text))
                {
                    sb.Append(txt.Center(printConfig.ticket_bottom_text));
                }
                #endregion
            }

            var receiptBottomInfo = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (receiptBottomInfo.NotEmpty()) sb.Append(txt.Center(receiptBottomInfo));
            return sb.ToString();
        }
        /// <summary>
        /// Wraps DecimalUtils.Trim2Str so quantities and prices can be trimmed to a chosen scale, 2
        /// decimals by default.
        /// </summary>
        private static String trim2str(float price, int scale = 2)
        {
            return DecimalUtils.Trim2Str(price, scale);
        }

        /// <summary>
        /// Used for every money amount on the tickets so all of them share one format.
        /// </summary>
        private static String Format(float price)
        {
            return DecimalUtils.Format(price);
        }

        /// <summary>
        /// Overload for amounts already held as text, such as the shopping card values.
        /// </summary>
        private static String Format(String price)
        {
            return DecimalUtils.Format(price);
        }

        #region 前台零售及会员
        #region 判断产品是否相同
        /// <summary>
        /// Decides whether two order lines may be merged. Because it is a static method taking
        /// OrderPro, calls such as Equals(merged, pro) inside this class pick it over
        /// object.Equals. Gift flag, price, single real price, discount rate and member-price use
        /// must all match; names and barcodes are not compared here.
        /// </summary>
        private static bool Equals(OrderPro pro1, OrderPro pro2)
        {
            return pro1.IsGift.Equals(pro2.IsGift) && pro1.Price.Equals(pro2.Price) &&
                   pro1.GetSingleRealPrice().Equals(pro2.GetSingleRealPrice()) &&
                   pro1.DiscountRate.Equals(pro2.DiscountRate) && pro1.UseVipPrice().Equals(pro2.UseVipPrice());
        }
        #endregion
        #endregion
    }
}
