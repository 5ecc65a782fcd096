/*
 * Builds the plain-text bodies of two recharge receipts, one for member-account top-ups and one
 * for shopping-card top-ups, and returns each as a string for the printer code. Both methods read
 * the paper width from the global device setting and create a TextFormatUtil for it. They then
 * append label/value rows, each started with addLineElement and closed by endLine before the next
 * row begins. Both end with the configured number of blank feed lines, and amounts are formatted
 * by DecimalUtils through private wrappers.
 */
using System.Text;
using Ride.hardware.printer.util;
using Ride.module.shop;
using Ride.module.setting;
using Ride.util;
using System.Text.RegularExpressions;
using Ride.module.shoppingcard;

namespace Ride.hardware.printer
{
    /// <summary>
    /// Holds no state; each call builds its own StringBuilder and formatter, so separate calls
    /// never mix their output.
    /// </summary>
    public static class RechargeTicketFormat
    {

        /// <summary>
        /// 充值成功小票 
        /// </summary>
        public static string MemberRechargeOrder(net.Result.MemberRechargeResult result, bool isReprint = false)
        {

            // The PrintSpe value picks the layout: "80mm" and "76mm" get two-column rows for order
            // number and time, and any other value gets plain "label + value" lines.
            string printType = module.setting.GlobalSetting.Get().DeviceSetting.PrintSpe;
            TextFormatUtil textFormatUtil = new TextFormatUtil(printType);
            bool is80mm = printType.Equals("80mm");

            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            if (isReprint)
                sb.AppendLine(textFormatUtil.Center("重打单"));

            // order_detail is read on every path below, so the result must carry it.
            module.MemberRechargeOrder rechargeOrder = result.order_detail;
            string shopName = result?.shop_name;
            // When a title template is configured, each match of the shop-name placeholder in it
            // is replaced by the shop name, e.g. template "Welcome {$店名}" with shop "A" prints
            // "Welcome A"; an empty template keeps the bare shop name.
            string ticketTitleText = ShopConfigUtils.Get().GetTicketTitleText();
            if (ticketTitleText.NotEmpty())
                shopName = Regex.Replace(ticketTitleText, "{\\$店名}", shopName);

            sb.Append(textFormatUtil.Center(shopName) + "\n \n");
             
            sb.AppendLine("");

            if (is80mm || printType.Equals("76mm"))
            {
                // Each row pairs a label and a value at equal 1f weight; endLine returns the
                // finished row, which must be appended before the next addLineElement call.
                textFormatUtil.addLineElement("充值单号：", 1f, 0).addLineElement(rechargeOrder.no, 1f, 2);
                sb.Append(textFormatUtil.endLine());

                if (!string.IsNullOrEmpty(rechargeOrder.create_time))
                {
                    textFormatUtil.addLineElement("充值时间：", 1f, 0).addLineElement(rechargeOrder.create_time, 1f, 2);
                    sb.Append(textFormatUtil.endLine());
                }
            }
            else
            {
                sb.AppendLine("充值单号：" + rechargeOrder.no);
                if (!string.IsNullOrEmpty(rechargeOrder.create_time))
                    sb.AppendLine("充值时间：" + rechargeOrder.create_time);

            }
            // The amount row goes through the formatter for every paper width, unlike the number
            // and time rows above, and the price string is passed in without Format.
            textFormatUtil. addLineElement("充值金额：", 1f, 0).addLineElement(rechargeOrder.recharge_price, 1f, 2);
            sb.Append(textFormatUtil.endLine());

            // WriteLine adds a row that endLine then returns, which closes the order block before
            // the member details.
            textFormatUtil.WriteLine(); sb.Append(textFormatUtil.endLine()); sb.AppendLine(""); 
            module.member.model.Member member = rechargeOrder.vip;
            // The whole member block is skipped when the order has no member, and the phone number
            // is masked by GetMaskTel before printing.
            if (member != null)
            {
                textFormatUtil.addLineElement("会员姓名：", 1f, 0).addLineElement(member.name, 1f, 2);
                sb.Append(textFormatUtil.endLine());

                textFormatUtil.addLineElement("会员卡号：", 1f, 0).addLineElement(member.getCardNo(), 1f, 2);
                sb.Append(textFormatUtil.endLine());

                textFormatUtil.addLineElement("余额支付：", 1f, 0).addLineElement(Format(member.wallet), 1f, 2);
                sb.Append(textFormatUtil.endLine());

                textFormatUtil.addLineElement("会员积分：", 1f, 0).addLineElement(Format(member.bonus), 1f, 2);
                sb.Append(textFormatUtil.endLine());

                textFormatUtil.addLineElement("会员号码：", 1f, 0).addLineElement(Ride.util.Utils.GetMaskTel(member.tel), 1f, 2);
                sb.Append(textFormatUtil.endLine());
            }

            textFormatUtil.WriteLine(); sb.Append(textFormatUtil.endLine());

            // Prints one row per payment entry, with the method name on the left and the formatted
            // amount on the right; a null list prints no rows.
            if (rechargeOrder.paydetail != null)
            {
                foreach (module.Pay p in rechargeOrder.paydetail)
                {
                    textFormatUtil.addLineElement(p.pay_method, 1f, 0).addLineElement(Format(p.price), 1f, 2);
                    sb.Append(textFormatUtil.endLine());
                }
            }

            // These are blank lines added after the body; a count of zero or less adds none.
            int extraLineCount = module.setting.GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            for (int i = 0; i < extraLineCount; i++)
            {
                sb.AppendLine();
            }

            return sb.ToString();
        }



        /// <summary>
        /// 购物卡充值成功小票 
        /// </summary>
        public static string ShoppingCardRechargeOrder(net.Result.ShoppingCardRechargeResult result, bool isReprint = false)
        {

            // Both cz_info and shop_card come from the nested result, and only card is
            // null-checked below.
            ShoppingCardRechargeOrder order = result.result.cz_info;
            ShoppingCard card = order.shop_card;

            string printType = module.setting.GlobalSetting.Get().DeviceSetting.PrintSpe;
            TextFormatUtil textFormatUtil = new TextFormatUtil(printType);
            bool is80mm = printType.Equals("80mm");

            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            if (isReprint)
                sb.AppendLine(textFormatUtil.Center("重打单"));
             
                // Here the shop name comes from the local shop configuration rather than the
                // server result, and then the same title-template substitution applies.
                string shopName = Ride.module.shop.ShopConfigUtils.Get().GetShop().name;
                string ticketTitleText = ShopConfigUtils.Get().GetTicketTitleText();
                if (ticketTitleText.NotEmpty())
                    shopName = Regex.Replace(ticketTitleText, "{\\$店名}", shopName);

                sb.AppendLine(textFormatUtil.Center(shopName)+"\n"); 

            if (is80mm || printType.Equals("76mm"))
            {
                textFormatUtil.addLineElement("充值单号：", 1f, 0).addLineElement(order.biz_no, 1f, 2);
                sb.Append(textFormatUtil.endLine());

                if (!string.IsNullOrEmpty(order.create_time))
                {
                    textFormatUtil.addLineElement("充值时间：", 1f, 0).addLineElement(order.create_time, 1f, 2);
                    sb.Append(textFormatUtil.endLine());
                }

            }
            else
            {
                sb.AppendLine("充值单号：" + order.biz_no);
                if (!string.IsNullOrEmpty(order.create_time))
                    sb.AppendLine("充值时间：" + order.create_time);

            }
            textFormatUtil.addLineElement("充值金额：", 1f, 0).addLineElement(order.price, 1f, 2);
            sb.Append(textFormatUtil.endLine());

            // The gift amount is printed as a raw string next to the recharge amount.
            textFormatUtil.addLineElement("赠送金额：", 1f, 0).addLineElement(order.handsel_price, 1f, 2);
            sb.Append(textFormatUtil.endLine());

            textFormatUtil.WriteLine(); sb.Append(textFormatUtil.endLine());
             
            // Card details print only when the order includes a card; balances come from the
            // card's getters and are passed through Format.
            if (card != null)
            {
                textFormatUtil.addLineElement("姓名：", 1f, 0).addLineElement(card.name, 1f, 2);
                sb.Append(textFormatUtil.endLine());

                textFormatUtil.addLineElement("购物卡号：", 1f, 0).addLineElement(card.no, 1f, 2);
                sb.Append(textFormatUtil.endLine());

                textFormatUtil.addLineElement("购物卡余额：", 1f, 0).addLineElement(Format(card.getPrice()), 1f, 2);
                sb.Append(textFormatUtil.endLine());

                textFormatUtil.addLineElement("赠送金余额：", 1f, 0).addLineElement(Format(card.getGiftPrice()), 1f, 2);
                sb.Append(textFormatUtil.endLine());
            }

            textFormatUtil.WriteLine(); sb.Append(textFormatUtil.endLine());

            // Prints a single payment row built from the order's pay type and its price, not from
            // a list of payments.
            textFormatUtil.addLineElement(order.pay_type, 1f, 0).addLineElement(Format( order.price), 1f, 2);
            sb.Append(textFormatUtil.endLine());

            int extraLineCount = module.setting.GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            for (int i = 0; i < extraLineCount; i++)
            {
                sb.AppendLine();
            }

            return sb.ToString();
        }


        #region 字符串拼接

        /// <summary>
        /// These wrappers forward to DecimalUtils. Format has float and string overloads, so
        /// numeric fields and string fields from the server are both formatted by DecimalUtils.
        /// </summary>
        private static string trim2str(float price, int scale = 2)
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

        #endregion

    }
}
