/*
 * Turns an Order into the command list for a point-of-sale sales receipt by appending to one
 * PrintData buffer in a fixed top-to-bottom order. That order is: header and order info, item
 * lines, totals, discount and payment lines, member details, footer image, text and QR code,
 * coupon slips, unclaimed gift items, then feed and optional cut. Shop config (ShopConfigUtils),
 * device settings (GlobalSetting) and a local suffix setting switch individual sections and fonts
 * on or off. The item loop accumulates the real and original totals that the later total lines
 * print. When accumulated printing is on, that loop works on a merged list of same-barcode items
 * rather than on the order's own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ride.@global;
using Ride.hardware.printer.util;
using Ride.module.coupon;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;

namespace Ride.hardware.printer
{
    /// <summary>
    /// Has only static members and keeps no state between calls; each Format call starts a fresh
    /// PrintData, so calls are independent.
    /// </summary>
    public class TicketFormatPos
    {
        /// <summary>
        /// The result is printData.getPrintData(), and the order of the append calls below is the
        /// printed order. order.pro_list and order.pay_list are iterated without null checks, and
        /// the order number must have at least four characters for the Substring below.
        /// </summary>
        public static List<String[]> Format(Order order, model.Printer printer)
        {
            var printData = new PrintData();

            // The top image, when configured, is the very first thing on the ticket.
            var Img = ShopConfigUtils.Get().GetTicketTop_Img();
            if (Img.NotEmpty()) printData.printImg(Img);
            var shopName = ShopConfigUtils.Get().GetShop().name;
            var ticketTitle = ShopConfigUtils.Get().GetTicketTitleText();
            // The configured title is a template in which "{$店名}" is replaced by the shop name,
            // e.g. title "Welcome to {$店名}" with shop "North" gives "Welcome to North"; with no
            // title the bare shop name is used.
            if (ticketTitle.NotEmpty()) shopName = Regex.Replace(ticketTitle, "{\\$店名}", shopName);

            var orderNo = order.getNo();
            var shortNo = "#" + orderNo.Substring(orderNo.Length - 4);
            // In large-font mode the font is switched back to "小号" right after the shop name,
            // because every later line is meant to print in the small font.
            if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize == true)
            {
                printData.setFontSize("大号");
                printData.Center(shopName, printer.spe, "大号");
                printData.setFontSize("小号");
            }
            else
            {
                printData.Center(shopName, printer.spe, "小号");
            }
            // Practice-mode and manually confirmed orders get a marker line under the shop name.
            if (GlobalSetting.Get().CommonSetting.PracticeMode) printData.Center("练习模式订单", printer.spe, "小号");
            if (order.isManuallyAffirm)
            {
                printData.Center("移动支付手动确认单", printer.spe, "小号");
            }

            printData.feedLine(1);

            if (GlobalSetting.Get().DeviceSetting.ReceiptIsPrintBarcode) printData.printBarcode(orderNo, true);
            printData.print("订单号：" + orderNo, true);
            // If the finish time cannot be converted or formatted, the time line is dropped and
            // the rest of the ticket still prints.
            try
            {
                printData.print("下单时间：" + DateUtils.FormatDate(order.finish_time, true).ToString("yyyy-MM-dd HH:mm:ss"), true);
            }
            catch (Exception)
            {
            }

            printData.printLine();

            //订单商品列表
            var proList = new List<OrderPro>(order.pro_list);
            // This list is what gets printed, summed and counted below: either the merged copies
            // or the order's own pro_list.
            List<OrderPro> ticketProList = new List<OrderPro>(); // 要打印的商品列表
            // Chooses the prefix before each item name: "bar_code" gives barcode/name, "serialnum"
            // gives No/name, and any other value, including the "" default, gives the name alone.
            var com = LocalData.Get("TICKET_PRO_SUFFIX", "");
            printData.print4Str("品名", "数/重", "单价", "小计");
            // Merge rule: the first item, items with no barcode and weighed ("散称") items are
            // always added as separate entries. Any other item is folded into an earlier entry
            // that has the same barcode and passes the Equals helper. E.g. two lines with the same
            // barcode and prices, Num 1 and Num 2, become one line with Num 3.
            if (ShopConfigUtils.Get().GetCommonGoodsAccumulatedPrinted())
            {
                var ticketProSourceList = new List<OrderPro>();
                foreach (var pro in proList)
                {
                    if (ticketProSourceList.Count <= 0 || pro.Barcode.IsEmpty()
                                                       || pro.Type.Equals("散称"))
                    {
                        // The merged list stores the results of Copy(), so the Num addition below
                        // is applied to those entries and not to pro itself.
                        ticketProSourceList.Add(pro.Copy());
                        continue;
                    }

                    var notExists = true;
                    // Only earlier entries with the same non-empty barcode are candidates. A
                    // candidate that differs in gift flag, price, discount rate or VIP-price use
                    // is skipped, so a gifted unit and a paid unit of one product stay on separate
                    // lines.
                    foreach (var oldPro in ticketProSourceList
                        .Where(merged => merged.Barcode.NotEmpty() && merged.Barcode.Equals(pro.Barcode)))
                    {
                        if (!Equals(oldPro, pro))
                        {
                            continue;
                        }

                        // Only Num is added; every other field keeps the value of the first entry
                        // that was merged into.
                        oldPro.Num += pro.Num;
                        notExists = false;
                        break;
                    }

                    if (notExists) ticketProSourceList.Add(pro.Copy());
                }
                
                ticketProList = new List<OrderPro>(ticketProSourceList);
            }
            else
            {
                ticketProList = proList;
            }
            
            var isShowProUnit = ShopConfigUtils.Get().GetTicketIsShowProUnit();
            // order_price sums each printed line's real price and later becomes the payable
            // amount; pro_original_price sums original prices for the "原价合计" line.
            var order_price = 0f;
            var pro_original_price = 0f;
            for (var i = 0; i < ticketProList.Count; i++)
            {
                var pro = ticketProList[i];
                var pro_price = pro.GetRealPrice();
                order_price += pro_price;

                pro_original_price += pro.GetTotalOriginalPrice();
                var line1 = (i + 1) + ".";
                switch (com)
                {
                    case "bar_code":
                        // E.g. with suffix "bar_code", barcode "690123" and name "Milk" the line
                        // reads "1.690123/Milk"; with an empty barcode it reads "1.Milk".
                        line1 += !string.IsNullOrEmpty(pro.Barcode) ? (pro?.Barcode + "/" + pro?.Name) : pro?.Name;
                        break;
                    case "serialnum":
                        line1 += !string.IsNullOrEmpty(pro.No) ? (pro?.No + "/" + pro?.Name) : pro?.Name;
                        break;
                    case "否":
                        line1 += pro?.Name;
                        break;
                    default:
                        line1 += pro?.Name;
                        break;
                }

                var single_price = Format(pro.GetSingleRealPrice());
                // The quantity is rendered with scale 3, which leaves room for weights; the unit
                // name is appended when the shop config asks for it.
                var num = trim2str(pro.Num,3);
                if (isShowProUnit) num += "/" + pro.UnitName;
                var price = Format(pro_price);

                printData.print(line1, true);
                // For a weighed item whose real price is hidden, the quantity and unit-price
                // columns are overwritten with "一份" and "见标签", replacing any appended unit. The
                // line total still prints the real price.
                if (pro.Type.Equals("散称") && ShopConfigUtils.Get().GetHideTicketRealPrice())
                {
                    num = "一份";
                    single_price = "见标签";
                }
                printData.print4Str(" ", num, single_price, price);

                var tip = "";
                var original_price = pro.GetTotalOriginalPrice();
                // Both prices are trimmed to two decimals before comparing, so float noise below a
                // cent does not add an original-price note; e.g. real 9.00 against original 10.00
                // adds "原价:10、" (10 as formatted by trim2str).
                if (Math.Abs(DecimalUtils.Trim(pro_price, 2) - DecimalUtils.Trim(original_price, 2)) > 0.001)
                    tip += "原价:" + trim2str(original_price, 2) + "、";
                if (pro.UseVipPrice()) tip += "会员价、";
                // This is an assignment, not an append, so a gift line shows only "赠送" even if an
                // original-price or member-price note was built above.
                if (pro.IsGift) tip = "赠送、";
                // Drops the trailing "、" before wrapping in parentheses, e.g. "原价:10、会员价、" prints
                // as "(原价:10、会员价)".
                if (!string.IsNullOrEmpty(tip)) printData.print("(" + tip.Substring(0, tip.Length - 1) + ")", true);
                if (!string.IsNullOrEmpty(pro.Remark)) printData.print("(备注:" + pro.Remark + ")", true);

		//导购员信息
                if (pro.SaleStaff != null) printData.print("(导购员：" + pro.SaleStaff.name + ")", true);
            }

            printData.printLine();

            //计算支付
            var pay_price = 0f;
            var coupon_bundle_price = 0f;
            var ticketDiscountPrice = 0f;
            // Entries of type "支付" are money actually paid. Every other entry counts toward the
            // discount total coupon_bundle_price, including rounding-off ("抹零") entries, which are
            // separated out below.
            foreach (var pay in order.pay_list)
                if (pay.type.Equals("支付"))
                {
                    pay_price += pay.price;
                }
                else
                {
                    coupon_bundle_price += pay.price;
                    if (pay.name is "抹零" or "满额优惠") ticketDiscountPrice += pay.price;
                    if (pay.is_coupon) ticketDiscountPrice += pay.price; // 显示优惠券
                }

            var change_price = order.change_price;
            if (change_price > 0) pay_price += change_price;//找零算实收
            //存零只算会员余额,当做找零，3.24反复让商户确认
            var save_price = order.save_price;
            // Saved change is added to the received amount in the same way as change.
            if (save_price > 0) pay_price += save_price;

            // First throws when no "优惠" entry named "抹零" exists; the catch then leaves payMethod
            // null, which selects the no-rounding branch below.
            PayMethod payMethod = null;
            try
            {
                payMethod = order.pay_list.First(method => method.type.Equals("优惠") && method.Name.Equals("抹零"));
            }
            catch (Exception)
            {
            }

            printData.print2Str("原价合计：", Format(pro_original_price));
            // The rounding-off amount is taken out of the discount total so it prints on its own
            // line, e.g. discounts 5.30 including 0.30 rounding print "优惠 5.00" and "抹零 0.30".
            // Without a rounding entry the rounding line prints "0.00", and the discount line
            // prints only when the total is non-zero.
            if (payMethod != null)
            {
                coupon_bundle_price -= payMethod.price; // 已经出了抹零当做0.xx ,在数据库是标识有
                if (coupon_bundle_price >= 0) // 出现优惠（无优惠，是没有优惠的相减出现负数）
                    printData.print2Str("优    惠：", Format(coupon_bundle_price));
                printData.print2Str("抹    零：", Format(payMethod.price));
            }
            else
            {
                if (coupon_bundle_price != 0) // 出现优惠（无优惠，是没有优惠的相减出现负数）
                    printData.print2Str("优    惠：", Format(coupon_bundle_price));
                printData.print2Str("抹    零：", "0.00");
            }

            printData.printLine();

            // Payable equals the item real prices minus the rounding-off amount, e.g. items 20.30
            // with 0.30 rounding print "应收金额 20.00".
            if (payMethod != null) order_price -= payMethod.price; // 已经出了抹零当做数据库已经0.zz
            printData.print2Str("应收金额：", Format(order_price));
            printData.print2Str("实    收：", Format(pay_price));
            // The change line is printed only when change is positive; its large-font variant
            // switches back to "小号" afterwards.
            if (change_price > 0)
            {
                if (GlobalSetting.Get().DeviceSetting.ReceiptChangePriceFontsize == true)
                {
                    printData.setFontSize("大号");
                    printData.print2Str("找 零：", Format(change_price));
                    printData.setFontSize("小号");
                }
                else
                {
                    printData.print2Str("找    零：", Format(change_price));
                }
            }

            if (save_price > 0) printData.print2Str("会员存零：", Format(save_price));

            printData.printLine();
            
            // Holds the category ids whose per-category subtotal should be printed; items are
            // matched against it with Contains.
            var cateProTotailPrice = ShopConfigUtils.Get().GetTicketIsShowCateProTotailPrice();

            if (cateProTotailPrice.NotEmpty())
            {
                //是否有特定的商品类别需打印计算
                var cateProMap = new Map<string, float>();       //富含每种商品类别id的订单中数量和       {cate_id=total_price}
                // First pass: sums GetRealPrice per category id over the printed list, counting
                // only items whose category id is non-empty and listed.
                foreach (var orderPro in ticketProList
                    .Where(orderPro => orderPro.CateId.NotEmpty() && cateProTotailPrice.Contains(orderPro.CateId)))
                {
                    if (!cateProMap.ContainsKey(orderPro.CateId))
                    {
                        cateProMap.Put(orderPro.CateId, orderPro.GetRealPrice());
                    }
                    else
                    {
                        cateProMap.Put(orderPro.CateId, cateProMap.Get(orderPro.CateId) + orderPro.GetRealPrice());
                    }
                }

                // Second pass: maps each category id to its name through ProPool's MapCate,
                // skipping ids with no name, and adds together ids that share a name, so two ids
                // both named "Drinks" print a single "Drinks：" line.
                using var enumerator = cateProMap.GetEnumerator();
                var cate_dic = new Map<string, float>();     //{cate_name=total_price}
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    var cate_id2cate_name = ProPool.Get().MapCate;
                    if (!cate_id2cate_name.ContainsKey(item.Key))
                    {
                        continue;
                    }

                    if (cate_dic.ContainsKey(cate_id2cate_name.Get(item.Key)))
                    {
                        cate_dic.Put(
                            cate_id2cate_name.Get(item.Key),
                            cate_dic.Get(cate_id2cate_name.Get(item.Key)) + item.Value);
                    }
                    else
                    {
                        cate_dic.Put(cate_id2cate_name.Get(item.Key), item.Value);
                    }
                }

                foreach (var kvp in cate_dic)
                {
                    printData.print2Str(kvp.Key + "：", Format(kvp.Value));
                }
            }

            // "件数" counts printed lines, so merged items count once; the total quantity line is
            // separate and optional.
            printData.print("件数：" + ticketProList.Count, true);
            if (ShopConfigUtils.Get().GetTicketIsDisplaytotalnum()) printData.print($"订单商品总数量：{order.getProSum()}\n", true);
            if (order.sale_staff != null) printData.print("导购员：" + order.sale_staff.no, true);
            if (order.staff != null) printData.print("收银员：" + order.staff.no, true);
            // Prints one line per discount entry; points redemption ("积分换购") also shows the points
            // consumed.
            foreach (var payMethod2 in order.pay_list.Where(method => method.type.Equals("优惠")))
                if (payMethod2.name.Equals("积分换购"))
                {
                    var bonus = DecimalExtensions.Format(payMethod2.deduct_bonus);
                    printData.print(payMethod2.name + ":" + Format(payMethod2.price) + "(消费积分:" + bonus + ")", true);
                }
                else
                {
                    printData.print(payMethod2.name + ":" + Format(payMethod2.price), true);
                }

            foreach (var pay in order.pay_list)
            {
                if (pay.type.Equals("支付"))
                {
                    if (pay.name.EqualsAnyOne("余额支付", "会员赠送余额支付"))
                    {
                        // Masks the balance card number, keeping at most three leading and four
                        // trailing characters. E.g. 8 chars "12345678" gives "12****78", 11 chars
                        // "13812345678" gives "138****5678", and 4 chars "1234" gives "12****4".
                        // Lengths 0 and 1 fall to default and stay unchanged.
                        var cardNo = pay.card_no;
                        var strLength = cardNo.Length;
                        switch (strLength)
                        {
                            case 2:
                                cardNo = cardNo.Substring(0, 1) + "****";
                                cardNo = cardNo.Substring(0, 1) + "****";
                                break;
                            case 3:
                                cardNo = cardNo.Substring(0, 2) + "****";
                                break;
                            case 4:
                                cardNo = cardNo.Substring(0, 2) + "****" + cardNo.Substring(3, 1);
                                break;
                            case 5:
                                cardNo = cardNo.Substring(0, 2) + "****" + cardNo.Substring(3, 2);
                                break;
                            case 6:
                                cardNo = cardNo.Substring(0, 2) + "****" + cardNo.Substring(4, 2);
                                break;
                            case 7:
                                cardNo = cardNo.Substring(0, 2) + "****" + cardNo.Substring(5, 2);
                                break;
                            case 8:
                                cardNo = cardNo.Substring(0, 2) + "****" + cardNo.Substring(6, 2);
                                break;
                            case 9:
                                cardNo = cardNo.Substring(0, 3) + "****" + cardNo.Substring(7, 2);
                                break;
                            case 10:
                                cardNo = cardNo.Substring(0, 3) + "****" + cardNo.Substring(7, 3);
                                break;
                            default:
                                if (strLength > 10)
                                    cardNo = cardNo.Substring(0, 3) + "****" + cardNo.Substring(7, 4);
                                break;
                        }

                        printData.print("会员号::" + cardNo, true);
                    }

                    printData.print(pay.name + ":" + Format(pay.price), true);

                    // WeChat and Alipay payments also show their transaction number when one is
                    // present.
                    if(pay.name.EqualsAnyOne("微信支付", "支付宝支付")&& pay.first_no.NotEmpty()) printData.print("交易号:" + pay.first_no, true);
                }

                // Shopping-card payments print their balance text whatever the entry's type, since
                // this check is outside the "支付" branch.
                var name = pay.Name;
                if ((name.Equals("购物卡") || name.Equals("购物卡赠送金")) && !string.IsNullOrEmpty(pay.balance))
                    printData.print(pay.balance, true);
            }

            //会员信息
            var member = order.member;
            if (member != null)
            {
                printData.printLine();
                var name = member.name;
                var namePartLength = name.Length;
                // Name masking: one character is kept as is, two characters become "*" plus the
                // second, and longer names keep the first and last with one "*", e.g. "ABC"
                // becomes "A*C".
                name = namePartLength switch
                {
                    <= 1 => name,
                    2 => "*" + name.Substring(1),
                    _ => name.Substring(0, 1) + "*" + name.Substring(namePartLength - 1)
                };
                var cardNo = member.vip_no ?? string.Empty;
                var cardPartLength = cardNo.Length;
                // When showing the full card number is off: 4–10 chars keep the first two and last
                // two, 11 or more keep the first three and characters 7–10, 2–3 chars keep the
                // first and last (e.g. "123" becomes "1****3"), and shorter values stay unchanged.
                if (!GlobalSetting.Get().DeviceSetting.IsShowMemberCardNo)
                    cardNo = cardPartLength switch
                    {
                        >= 4 when cardPartLength < 11 => cardNo.Substring(0, 2) + "****" +
                                                         cardNo.Substring(cardPartLength - 2, 2),
                        >= 11 => cardNo.Substring(0, 3) + "****" + cardNo.Substring(7, 4),
                        >= 2 and < 4 => cardNo.First() + "****" + cardNo.Last(),
                        _ => cardNo
                    };
                printData.print("会员姓名：" + name + " 会员号：" + cardNo, true);
                // In offline mode the balance and points are printed as "***" instead of the
                // member's stored values.
                if (Global.sOfflineMode)
                {
                    printData.print("会员总余额：" + "***" + " 会员积分：" + "***", true);
                    printData.print("现金余额：" + "***" + " 赠送余额：" + "***", true);
                }
                else
                {
                    printData.print("会员总余额：" + member.wallet + " 会员积分：" + Format(member.bonus), true);
                    printData.print("现金余额：" + member.cash_balance + " 赠送余额：" + member.present_wallet, true);
                }

                // The amounts deducted in this purchase are printed only when positive.
                if (order.now_deduct_cash_balance > 0)
                    printData.print("本次消费本金余额:" + DecimalExtensions.Format(order.now_deduct_cash_balance),
                        true);
                if (order.now_deduct_present_wallet > 0)
                    printData.print("本次消费赠送金余额:" + DecimalExtensions.Format(order.now_deduct_present_wallet),
                        true);


                if (!string.IsNullOrEmpty(member.consume_bonus))
                    printData.print("本次消费积分:" + member.consume_bonus, true);
                if (!string.IsNullOrEmpty(member.update_bonus))
                    printData.print("本次消费获取积分:" + member.update_bonus, true);
            }

            //底图
            var bottom_img = ShopConfigUtils.Get().GetTicketBottom_Img();
            // The bottom image and the shop's bottom text follow the member block; the text is
            // skipped when print_config is absent or its text is empty.
            if (bottom_img.NotEmpty()) printData.printImg(bottom_img);
            var print_config = ShopConfigUtils.Get().GetShopConfig()?.print_config;
            if (print_config != null)
                if (!string.IsNullOrEmpty(print_config.ticket_bottom_text))
                    printData.Center(print_config.ticket_bottom_text, printer.spe, "小号");

            //小票二维码
            if (ShopConfigUtils.Get().TicketWithOrderQrcode())
                printData.printQrCode(
                    $"https://assistant.example/#orderDetail?shop_id={ShopConfigUtils.Get().GetShopId()}&no={orderNo}",
                    "电子账单二维码");


            // The counter (shoppe) code, when present, is printed as a barcode after a blank line.
            var shoppe_code = order.shoppe_code;
            if (shoppe_code.NotEmpty())
            {
                printData.feedLine(1);
                printData.printBarcode(shoppe_code, true);
            }

            // coupon 小票
            var couponBundle = order.coupon_bundle;
            // count is compared with each coupon's index so that a paper cut is inserted between
            // coupon slips but not after the last one; the final cut is left to the CutPaper
            // setting below.
            var count = couponBundle?.couponList?.Count;
            if (couponBundle?.couponList != null)
            {
                foreach (var coupon1 in couponBundle.couponList)
                {
                    printData.printLine();
                    printData.print(shopName, true);
                    printData.print(coupon1.name, true);
                    // The amount line is printed only for coupons with a non-zero price.
                    if (!(coupon1.price == 0)) printData.print(DecimalUtils.Format(coupon1.price) + "元", true);
                    var barCode = coupon1.bar_code;
                    if (!TextUtils.isEmpty(barCode)) printData.printBarcode(barCode, true);
                    if (!TextUtils.isEmpty(coupon1.qr_code_url)) printData.printQrCode(coupon1.qr_code_url);
                    if (!TextUtils.isEmpty(coupon1.bottom_text)) printData.print(coupon1.bottom_text, true);

                    if (!TextUtils.isEmpty(coupon1.remark)) printData.print(coupon1.remark, true);
                    var index = couponBundle.couponList.IndexOf(coupon1);
                    if (index != count - 1) printData.paperCut();
                }
            }

            /** 赠送商品 */
            var gift_pro_list = order.gift_pro_list;
            // Unclaimed gift items always print as barcode/name, whatever the suffix setting,
            // followed by the same quantity, unit-price and total columns as the main list.
            if (gift_pro_list is {Count: > 0})
            {
                printData.printLine();
                printData.print("当前有赠送商品未领取", true);
                printData.print("请到服务台领取(商品如下：)", true);

                for (var i = 0; i < order.gift_pro_list.Count; i++)
                {
                    var pro = order.gift_pro_list[i];
                    var line1 = (i + 1) + ".";
                    line1 += pro?.Barcode + "/" + pro?.Name;
                    var single_price = Format(pro.GetSingleRealPrice());
                    var num = trim2str(pro.Num,3);
                    if (isShowProUnit) num += "/" + pro.UnitName;
                    var price = Format(pro.GetRealPrice());

                    printData.print(line1, true);
                    printData.print4Str(" ", num, single_price, price);
                }
            }

            // The device's bottom info goes after a separator; extra feed lines and the cut come
            // last so they follow all content.
            var ticket_bottom_text = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
            if (ticket_bottom_text.NotEmpty())
            {
                printData.printLine();
                printData.Center(ticket_bottom_text, printer.spe, "小号");
            }

            var extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (extraFeedLineCount > 0) printData.feedLine(extraFeedLineCount);
            if (GlobalSetting.Get().DeviceSetting.CutPaper) printData.paperCut();

            return printData.getPrintData();
        }

        /// <summary>
        /// Delegates to DecimalUtils.Trim2Str; scale defaults to 2 and is 3 for quantities.
        /// </summary>
        private static string trim2str(float price,int scale = 2)
        {
            return DecimalUtils.Trim2Str(price, scale);
        }

        private static string Format(float price)
        {
            return DecimalUtils.Format(price);
        }

        private static string Format(string price)
        {
            return DecimalUtils.Format(price);
        }

        /// <summary>
        /// Used by the merge loop as the test for folding two same-barcode items: gift flag, list
        /// price, single real price, discount rate and VIP-price use must all match. Num, name and
        /// remark are not compared.
        /// </summary>
        private static bool Equals(OrderPro pro1, OrderPro pro2)
        {
            if (pro1.IsGift.Equals(pro2.IsGift)
                && pro1.Price.Equals(pro2.Price)
                && pro1.GetSingleRealPrice().Equals(pro2.GetSingleRealPrice())
                && pro1.DiscountRate.Equals(pro2.DiscountRate)
                && pro1.UseVipPrice().Equals(pro2.UseVipPrice())) return true;

            return false;
        }
    }
}
