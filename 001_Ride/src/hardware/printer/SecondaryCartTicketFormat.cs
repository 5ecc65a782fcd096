/*
 * Builds plain-text tickets for count cards. WriteOffOrder prints a redemption with
 * caller-supplied detail text and the remaining uses, and BuySecondaryCardOrder prints a purchase
 * with card name, expiry, use count and price. Both read the paper width from device settings,
 * centre a title and the shop name with TextFormatUtil, add a reprint banner when asked, mask the
 * member's phone and end with the configured number of blank lines. They return a string rather
 * than printer commands, so sending it to a printer is left to the caller.
 */
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net.result;
using Ride.util;
using System.Text;

namespace Ride.hardware.printer
{
    public class SecondaryCartTicketFormat
    {

        /// <summary>
        /// The info text is inserted verbatim between the two separator lines, just before the
        /// remaining-uses line.
        /// </summary>
        public static string WriteOffOrder(WriteOff order, string info, Member member = null,bool isReprint = false)
        {
            string spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            TextFormatUtil tf = new TextFormatUtil(spe);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            if (isReprint)
            {
                // The reprint banner goes first, above the ticket title.
                sb.AppendLine(tf.Center("重打单") ?? "");
            }
            // Each centred title is followed by a newline, a line holding a single space, and
            // another newline.
            sb.Append(tf.Center("次卡核销") + "\n \n");
            string shopName = ShopConfigUtils.Get().GetShop().name;
            sb.Append(tf.Center(shopName) + "\n \n");
            sb.AppendLine("");
            sb.AppendLine("收银员：" + order.staff_name);
            sb.AppendLine("订单编号：" + order.no);
            if (!string.IsNullOrEmpty(order.create_time))
            {
                sb.AppendLine("创建时间：" + order.create_time);
            }
            tf.WriteLine();
            sb.Append(tf.endLine());
            sb.AppendLine(info);
            sb.AppendLine("剩余可用:" + order.surplus_num + "次");
            tf.WriteLine();
            sb.Append(tf.endLine());

            if (member != null)
            {
                string tel = member.tel;
                // A number of 11 or more characters keeps its first three characters and
                // characters eight to eleven, with four asterisks between them, so 12345678901
                // becomes 123****8901. Anything after the eleventh character is dropped, and
                // shorter numbers print unmasked.
                if (tel.Length >= 11)
                {
                    tel = tel.Substring(0, 3) + "****" + tel.Substring(7, 4);
                }
                sb.AppendLine("会员:" + member.name + ",电话:" + tel);
            }
            int extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            // Feed is added as blank text lines here because the ticket is a string and not
            // PrintData; a count of zero or less adds none.
            for (int i = 0; i < extraFeedLineCount; i++)
            {
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public static string BuySecondaryCardOrder(BuySecondaryCardInfo order, Member member = null, bool isReprint = false)
        {
            string spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            TextFormatUtil tf = new TextFormatUtil(spe);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            if (isReprint)
            {
                sb.AppendLine(tf.Center("重打单") ?? "");
            }
            sb.Append(tf.Center("次卡购买") + "\n \n");
            string shopName = ShopConfigUtils.Get().GetShop().name;
            sb.Append(tf.Center(shopName) + "\n \n");
            sb.AppendLine("");
            // The cashier name is looked up in the shop config by staff_id rather than taken from
            // the order.
            var staff_name = ShopConfigUtils.Get().GetStaffById(order.staff_id).name;
            sb.AppendLine("收银员：" + staff_name);
            sb.AppendLine("订单编号：" + order.no);
            if (!string.IsNullOrEmpty(order.create_time))
            {
                sb.AppendLine("创建时间：" + order.create_time);
            }
            tf.WriteLine();
            sb.Append(tf.endLine());
            sb.AppendLine("次卡名称："+order.count_card_name);
            // The expiry shows the first 10 characters of create_time; a shorter, empty or missing
            // value is printed as it is, matching the creation-time line above.
            sb.AppendLine("有效期至："+(order.create_time != null && order.create_time.Length >= 10 ? order.create_time.Substring(0,10) : order.create_time));
            sb.AppendLine("消费次数："+order.num);
            sb.AppendLine("价格："+order.price);
            tf.WriteLine();
            sb.Append(tf.endLine());

            if (member != null)
            {
                string tel = member.tel;
                // The phone is masked exactly as in WriteOffOrder: 11 or more characters become
                // the first three, four asterisks and characters eight to eleven.
                if (tel.Length >= 11)
                {
                    tel = tel.Substring(0, 3) + "****" + tel.Substring(7, 4);
                }
                sb.AppendLine("会员:" + member.name + ",电话:" + tel);
                // Payment method and wallet balance print only for a member purchase; without a
                // member, neither line appears.
                sb.AppendLine("付款方式:"+order.pay_method+"   会员余额:"+member.wallet);
            }
            int extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            // Trailing blank lines stand in for printer feed, as in WriteOffOrder.
            for (int i = 0; i < extraFeedLineCount; i++)
            {
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
