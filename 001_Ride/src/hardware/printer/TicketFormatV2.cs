/*
 * Formats the other ticket kinds using the same frame as the POS receipt: a shop-name header from
 * the title template, optionally in large font, then a body, then extra feed lines and an optional
 * cut. Format(Order) hands the whole job to TicketFormatPos. The online-order and refund variants
 * get their body text from TicketFormat and wrap it in the header and trailer. The ParamsMap
 * variant prints a top-up refund slip and makes a synchronous member query over the network before
 * printing the member block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ride.hardware.printer.util;
using Ride.module.coupon;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.util;

namespace Ride.hardware.printer
{
    public static class TicketFormatV2
    {
	    /// <summary>
	    /// Regular sales receipts are built entirely by TicketFormatPos.Format.
	    /// </summary>
	    public static List<string[]> Format(Order order, Ride.hardware.printer.model.Printer printer)
	    {
		    return TicketFormatPos.Format(order, printer);
	    }

	    /// <summary>
	    /// The body is built first as one text block by TicketFormat.FormatOnlineOrder and printed
	    /// under the header. A reprint adds a "重打单" line in the same font size as the shop name.
	    /// </summary>
	    public static List<string[]> FormatOnlineOrder(Ride.module.order.model.OnlineOrder order, bool isReprint, model.Printer printer)
	    {
		    var content = TicketFormat.FormatOnlineOrder(order, isReprint, printer.spe, null);

		    var printData = new PrintData();
		    var shopName = ShopConfigUtils.Get().GetShop().name;
		    var ticketTitle = ShopConfigUtils.Get().GetTicketTitleText();
		    if (ticketTitle.NotEmpty()) shopName = Regex.Replace(ticketTitle, "{\\$店名}", shopName);
		    if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize == true)
		    {
			    printData.setFontSize("大号");
			    printData.Center(shopName, printer.spe, "大号");
			    // The reprint marker is printed before the font is switched back to "小号", so it
			    // matches the large shop name.
			    if (isReprint) printData.Center("重打单", printer.spe, "大号");
			    printData.setFontSize("小号");
		    }
		    else
		    {
			    printData.Center(shopName, printer.spe, "小号");
			    if (isReprint) printData.Center("重打单", printer.spe, "小号");
		    }


		    printData.print(content, true);

		    if (ShopConfigUtils.Get().TicketWithOrderQrcode())
		    {
			    printData.printQrCode($"https://assistant.example/#orderDetail?shop_id={ShopConfigUtils.Get().GetShopId()}&no={order.no}", "电子账单二维码");
		    }

		    // 台销有需求 跟随小票的字段
		    var shoppe_code = order.tiket_info?.shoppe_code;
		    // tiket_info may be null; the null-conditional then yields a null code, and NotEmpty
		    // decides whether the barcode prints.
		    if (shoppe_code.NotEmpty())
		    {
			    printData.feedLine(1);
			    printData.printBarcode(shoppe_code, true);
		    }
		
		    var extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
		    if (extraFeedLineCount > 0)
		    {
			    printData.feedLine(extraFeedLineCount);
		    }
		    if (GlobalSetting.Get().DeviceSetting.CutPaper)
		    {
			    printData.paperCut();
		    }

		    return printData.getPrintData();
	    }

	    /// <summary>
	    /// Same frame as the online-order ticket, but with no QR code or counter barcode.
	    /// </summary>
	    public static List<string[]> FormatTQRefundOrder(Map<string, string> map, bool isReprint, model.Printer printer)
	    {
		    var content = TicketFormat.FormatTQRefunOrder(map, isReprint, printer.spe, null);

		    var printData = new PrintData();
		    var shopName = ShopConfigUtils.Get().GetShop().name;
		    var ticketTitle = ShopConfigUtils.Get().GetTicketTitleText();
		    if (ticketTitle.NotEmpty()) shopName = Regex.Replace(ticketTitle, "{\\$店名}", shopName);
		    if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize == true)
		    {
			    printData.setFontSize("大号");
			    printData.Center(shopName, printer.spe, "大号");
			    if (isReprint) printData.Center("重打单", printer.spe, "大号");
			    printData.setFontSize("小号");
		    }
		    else
		    {
			    printData.Center(shopName, printer.spe, "小号");
			    if (isReprint) printData.Center("重打单", printer.spe, "小号");
		    }


		    printData.print(content, true);

		    var extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
		    if (extraFeedLineCount > 0) printData.feedLine(extraFeedLineCount);
		    if (GlobalSetting.Get().DeviceSetting.CutPaper) printData.paperCut();

		    return printData.getPrintData();
	    }

	    /// <summary>
	    /// Prints a refund slip for a top-up from the keys no, create_time, pay_method, price,
	    /// original_price and vip_no. A null or empty map returns empty print data with no header
	    /// at all.
	    /// </summary>
	    public static List<string[]> Format(ParamsMap map, model.Printer printer)
	    {
		    var printData = new PrintData();
		    if (map == null || map.Count <= 0) return printData.getPrintData();
		    var shopName = ShopConfigUtils.Get().GetShop().name;
		    var ticketTitle = ShopConfigUtils.Get().GetTicketTitleText();
		    if (ticketTitle.NotEmpty()) shopName = Regex.Replace(ticketTitle, "{\\$店名}", shopName);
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
		    printData.print("\n", true);
		    printData.print("原充值单号：" + map.Get("no"), true);
		    printData.print("退款时间：" + map.Get("create_time"), true);
		    printData.print("退款方式：" + map.Get("pay_method"), true);
		    printData.print("退款金额：" + map.Get("price"), true);
		    printData.print("扣款金额：" + map.Get("original_price"), true);
		    printData.printLine();
		    var string1 = map.Get("vip_no");
		    var paramsMap = new ParamsMap();
		    // The vip_no value is sent both as the phone and as the vip_no query parameter, so
		    // either kind of identifier can find the member.
		    paramsMap.Put("phone", string1).Put("vip_no", string1);
		    //网络拉取会员信息
		    var queryMemberResult = net.RestCsharp.HttpRequester.PostSync<net.Result.QueryMemberResult>(net.ApiClient.QUERY_MEMBER, paramsMap, 10);
		    var member = queryMemberResult?.result;
		    // The member lines are printed only when a member is found; the refund lines, bottom
		    // text, feed and cut are printed either way.
		    if (member != null)
		    {
			    if (!string.IsNullOrEmpty(member.vip_no))
			    {
				    // Copies vip_no into card_no on the fetched member object when vip_no is
				    // present.
				    member.card_no = member.vip_no;
			    }

			    var memberName = member.name;
			    var namePartLength = memberName.Length;
			    memberName = namePartLength switch
			    {
				    <= 1 => memberName,
				    2 => "*" + memberName.Substring(1),
				    _ => memberName.Substring(0, 1) + "*" + memberName.Substring(namePartLength - 1)
			    };
			    var memberCardNo = member.vip_no ?? string.Empty;
			    var cardPartLength = memberCardNo.Length;
			    // Same masking as the POS receipt for 4 or more characters, but here 2–3 character
			    // numbers stay unchanged, e.g. "123" prints as "123".
			    if (GlobalSetting.Get().DeviceSetting.IsShowMemberCardNo == false)
				    memberCardNo = cardPartLength switch
				    {
					    >= 4 and < 11 => memberCardNo.Substring(0, 2) + "****" + memberCardNo.Substring(cardPartLength - 2,
						    2),
					    >= 11 => memberCardNo.Substring(0, 3) + "****" + memberCardNo.Substring(7, 4),
					    _ => memberCardNo
				    };
			    printData.print("会员：" + memberName, true);
			    printData.print("会员号：" + memberCardNo, true);
			    printData.print("会员余额：" + member.wallet, true);
			    printData.print("会员积分：" + member.bonus, true);
			    printData.printLine();
		    }
		    var ticket_bottom_text = GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo;
		    // Unlike the POS receipt, the bottom text here is printed without a separator line
		    // before it.
		    if (ticket_bottom_text.NotEmpty()) printData.Center(ticket_bottom_text, printer.spe, "小号");

		    var extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
		    if (extraFeedLineCount > 0)
		    {
			    printData.feedLine(extraFeedLineCount);
		    }
		    if (GlobalSetting.Get().DeviceSetting.CutPaper)
		    {
			    printData.paperCut();
		    }

		    return printData.getPrintData();
	    }
    }
}
