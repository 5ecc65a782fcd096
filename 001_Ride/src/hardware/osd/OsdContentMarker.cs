/*
 * Builds overlay text from order and staff actions and sends it through OsdManager. Each ...Data
 * method formats its text with a TextFormatUtil sized to lineByteSize and the endLine helper,
 * which removes newlines unless mAppendLineFeed is set. When the current overlay is a DiJieOsd,
 * adding, editing or deleting a product redraws the whole order through refreshOrder instead of
 * showing one line, and setContent(string) asks for a clear first. Once registered on
 * OrderEventBus, it reacts to product changes, finished orders and manual clears; the other
 * handlers are empty. Most public methods return at once when OsdManager reports no overlay IP.
 */
using Ride.hardware.printer.util;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Windows;


namespace Ride.hardware.osd
{
    public class OsdContentMarker : OrderEventWatcher
    {
        private static OsdContentMarker mInstance;

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static OsdContentMarker Get() => mInstance ?? (mInstance = new OsdContentMarker());

        /// <summary>
        /// Sets the width for every later TextFormatUtil and for line(). A width of 64 also removes
        /// the dashed separator and the shopping-card part of the finish text.
        /// </summary>
        public void setLineByteSize(int lineByteSize)
        {
            this.lineByteSize = lineByteSize;
        }

        /// <summary>
        /// Starts at 40 until setLineByteSize changes it.
        /// </summary>
        private int lineByteSize = 40;

        /// <summary>
        /// Nothing in this class assigns this field, so it stays false and every formatted line has
        /// its "\n" characters removed.
        /// </summary>
        bool mAppendLineFeed;

        private OsdContentMarker() 
        {
        }

        public void RegisterEventWatcher()
        {
            OrderEventBus.Get().Register(this);
        }

        public void editOrderPro(Order order, OrderPro pro)
        {
            if (!enable()) return;

            // On a DiJie overlay the whole order is redrawn instead of showing a one-line edit
            // notice.
            if (isDiJieOsd())
            {
                refreshOrder(order);
                return;
            }
            // This path calls OsdManager.setContent(string), which passes clear as false, unlike
            // the private setContent used by add and delete.
            Osd().setContent(editOrderProData(pro));
        }

        private string editOrderProData(OrderPro pro)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            // Joins the edit label, product name, quantity and subtotal with commas into one line
            // of the configured width.
            return endLine(new System.Text.StringBuilder(), '修' + "改商品:" + pro.Name + "," + "数量:" + format(pro.Num) + "," + "小计:" + format(pro.GetRealPrice()), TextFormatUtil);
        }

        private static string format(float value)
        {
            return DecimalUtils.Format(value);
        }

        private bool isDiJieOsd()
        {
            return OsdManager.Get().GetOsd() is DiJieOsd;
        }

        private OsdManager Osd()
        {
            return OsdManager.Get();
        }

        private bool enable()
        {
            return OsdManager.Get().Enable();
        }

        public void delOrderPro(Order order, OrderPro pro)
        {
            if (!enable()) return;
            if (isDiJieOsd())
            {
                refreshOrder(order);
                return;
            }
            // The private setContent clears first only when the overlay is a DiJieOsd.
            setContent(delOrderProData(pro));
        }

        public void addOrderPro(Order order, OrderPro pro)
        {
            if (!enable()) return;
            if (isDiJieOsd())
            {
                refreshOrder(order);
                return;
            }
            setContent(addOrderProData(pro));
        }

        public void openCash(bool manual)
        {
            if (!enable()) return;
            // Notices such as cash drawer, hang-up and logout pass clear as false, so no clear is
            // queued before them.
            setContent(openCashData(manual), false);
        }

        public void delHangupOrder()
        {
            if (!enable()) return;
            setContent(delHangupOrderData(), false);
        }

        public void clearHangupOrder(int size)
        {
            if (!enable()) return;
            setContent(clearHangupOrderData(size), false);
        }

        public void logout(bool handover)
        {
            if (!enable()) return;
            // Nothing is shown when no staff member is currently logged in.
            Staff staff = ShopConfigUtils.Get().GetCurStaff();
            if (staff != null)
            {
                setContent(logoutData(handover, staff), false);
            }
        }

        public void clearOrder(Order order)
        {
            if (!enable()) return;
            setContent(clearOrderData(), false);
        }

        public void hangupOrder()
        {
            if (!enable()) return;
            setContent(hangupOrderData(), false);
        }

        public void refreshOrder(Order order)
        {
            if (!enable()) return;

            // Only a DiJie overlay gets the redrawn order; isSmOsd always returns false, so other
            // overlays get nothing.
            if (isDiJieOsd())
            {
                setContent(refreshOrderData(order));
                return;
            }

            if (isSmOsd())
            {
                return;
            }
        }

        private bool isSmOsd()
        {
            return false;
        }

        public void orderFinish(Order order)
        {
            if (!enable()) return;
            // The product list is included only for a DiJie overlay; otherwise the text is just
            // totals, payments and the footer.
            bool showProList = isDiJieOsd();
            setContent(onFinishData(order, showProList));
        }

        private void setContent(string data)
        {
            // The clear flag equals isDiJieOsd, so a DiJie overlay is cleared before each text
            // sent this way.
            Osd().setContent(data, isDiJieOsd());
        }

        private void setContent(string data, bool clear)
        {
            Osd().setContent(data, clear);
        }

        /// <summary>
        /// Only builds and returns the login line; it does not check enable and sends nothing to
        /// the overlay.
        /// </summary>
        public string login(Staff staff)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            endLine(sb, "员工登录：" + staff.no + " " + DateUtils.GetCurFormatDate(), TextFormatUtil);
            return sb.ToString();
        }

        private string logoutData(bool handover, Staff staff)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            String str = handover ? "员工交接班" : "员工退出登录";
            endLine(sb, str + ":" + staff.no + " " + DateUtils.GetCurFormatDate(), TextFormatUtil);
            return sb.ToString();
        }

        private string openCashData(bool manual)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A drawer opened by hand from the menu says so, as Reporter logs it ("手动开钱箱").
            string action = manual ? "手动开钱箱" : "开钱箱";
            // staff() can return null; the cashier part is only added when a staff member is set.
            string log = action;
            Staff curStaff = staff();
            if (curStaff != null)
            {
                log += " " + '收' + '银' + '员' + ":" + curStaff.no;
            }
            endLine(sb, log, TextFormatUtil);
            return sb.ToString();
        }

        private string clearOrderData()
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            endLine(sb, "清空订单", TextFormatUtil);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the finish text in sb and also keeps each line in logs. When logs has 16 entries
        /// or fewer, sb is returned. Otherwise only the last 16 entries are joined. Each listed
        /// product adds two entries. For example, 10 products give 20 entries, plus the separator,
        /// total, payment and footer, 24 in all. Entries 8 to 23 are kept, so the first four
        /// products are dropped. The separator from line() goes only into logs, never into sb, so
        /// it appears only in the shortened result.
        /// </summary>
        private string onFinishData(Order order, bool showProList)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            float price = 0;
            List<string> logs = new List<string>();
            List<OrderPro> pro_list = order.pro_list;
            foreach (OrderPro pro in pro_list)
            {
                float realPrice = pro.GetRealPrice();
                // The total adds up every product's real price, even when the product list is not
                // shown.
                price += realPrice;
                if (!showProList)
                {
                    continue;
                }
                string proName = pro.Name;
                string elem1 = format(pro.GetSingleRealPrice());
                string elem2 = format(pro.Num);
                string elem3 = format(realPrice);
                string barcode = pro.Barcode;
                if (!TextUtils.isEmpty(barcode))
                {
                    proName += "/" + barcode;
                }
                logs.Add(endLine(sb, proName, TextFormatUtil));
                // Unit price, quantity and subtotal go on a second line as three elements of size
                // 12 with mode 2, then an empty element of size 4.
                TextFormatUtil.addLineElement(elem1, 12f, 2).addLineElement(elem2, 12f, 2)
                    .addLineElement(elem3, 12f, 2).addLineElement("", 4f, 2);
                var proStr = TextFormatUtil.endLine();
                if (!mAppendLineFeed)
                {
                    proStr = proStr.Replace("\n", "");
                }
                sb.Append(proStr);
                logs.Add(proStr);
            }
            logs.Add(line());
            float pay = 0;
            float cash = 0;
            string payStr = "支付项:";
            PayMethod shoppingCard = null;
            foreach (PayMethod payMethod in order.pay_list)
            {
                payStr += (payMethod.Name + ":" + format(payMethod.price) + "，");
                // Payments whose type is exactly "支付" add to pay; every other type adds to cash,
                // which is shown under the third label when it is above zero.
                if (payMethod.type.Equals("支付"))
                {
                    pay += payMethod.price;
                }
                else
                {
                    cash += payMethod.price;
                }
                // If several payments are shopping cards, the last one in pay_list is used.
                if (payMethod.isShoppingCard())
                {
                    shoppingCard = payMethod;
                }
            }
            float change_price = order.change_price;
            // Change and saved amounts are added to pay. For example, a "支付" payment of 100 with
            // change_price 5 shows a received amount of 105.
            if (change_price > 0)
            {
                pay += change_price;
            }
            float save_price = order.save_price;
            if (save_price > 0)
            {
                pay += save_price;
            }
            price = trim(price);
            pay = trim(pay);
            string count = "合计:" + format(trim(price)) + " " + "实收:" + format(trim(pay));
            if (cash > 0)
            {
                count += "" + " " + "优惠:" + format(trim(cash));
                // When cash is above zero, every space in count is removed, including the one
                // between the total and received parts. The change and saved parts appended
                // afterwards keep their spaces.
                count = count.Replace(" ", "");
            }
            if (change_price > 0)
            {
                count += " " + "找零:" + format(trim(change_price));
            }
            if (save_price > 0)
            {
                count += " " + "存零:" + format(trim(save_price));
            }
            string count2 = endLine(sb, count, TextFormatUtil);
            logs.Add(count2);
            // The payment and footer lines use a fixed width of 80, whatever lineByteSize is.
            TextFormatUtil TextFormatUtil2 = new TextFormatUtil(80);
            // payStr always starts with its prefix, so this check always passes. Cutting the last
            // character removes the trailing comma, or the prefix's colon when pay_list is empty.
            if (payStr.Length > 0)
            {
                payStr = payStr.Substring(0, payStr.Length - 1);
                payStr = endLine(sb, payStr, TextFormatUtil2);
                logs.Add(payStr);
            }
            string str = "";
            Member member = order.member;
            if (member != null)
            {
                str += "" + " " + "会" + '员' + ":" + member.getCardNo();
            }
            // The shopping-card number is left out when the width is 64 or the card number is
            // empty.
            if (shoppingCard != null && 64 != lineByteSize)
            {
                string card_no = shoppingCard.card_no;
                if (!TextUtils.isEmpty(card_no))
                {
                    str += "" + " " + "购" + '物' + '卡' + ":" + card_no;
                }
            }
            string str2 = "单号:" + order.getNo();
            // finish_time is converted by DateUtils.FormatDate with true, then printed as
            // yyyy-MM-dd HH:mm:ss.
            string str3 = "时间:" + DateUtils.FormatDate(order.finish_time, true).ToString("yyyy-MM-dd HH:mm:ss");
            var bottomLine = str2 + " " + str3;
            Staff staff = order.staff;
            if (staff != null)
            {
                bottomLine += " " + '收' + '银' + '员' + ":" + staff.no;
            }
            if (!TextUtils.isEmpty(str))
            {
                bottomLine += str;
            }
            string str5 = endLine(sb, bottomLine, TextFormatUtil2);
            logs.Add(str5);
            string res = sb.ToString();
            int count3 = logs.Count;
            // For example, with showProList false there are only four entries, so the whole sb
            // text is returned.
            if (count3 <= 16)
            {
                return res;
            }
            res = "";
            for (int i = count3 - 16; i < count3; i++)
            {
                res += logs[i];
            }
            return res;
        }

        /// <summary>
        /// Returns lineByteSize dashes (40 by default) and appends them to sb only when one is
        /// passed; at width 64 it returns an empty string.
        /// </summary>
        private string line(System.Text.StringBuilder sb = null)
        {
            if (64 == lineByteSize)
            {
                return "";
            }
            string str = "";
            for (int i = 0; i < lineByteSize; i++)
            {
                str += "-";
            }
            sb?.Append(str);
            return str;
        }

        /// <summary>
        /// An order with no products, or a null list, yields an empty string, which refreshOrder
        /// still sends, so a DiJie overlay is cleared and given no text.
        /// </summary>
        private string refreshOrderData(Order order)
        {
            if (order.pro_list == null || order.pro_list.Count == 0)
            {
                return "";
            }
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            lineFeed(sb);
            float price = 0;
            // The loop runs over a copy, so a change to order.pro_list while it runs cannot make
            // the enumeration throw.
            List<OrderPro> pro_list = new List<OrderPro>(order.pro_list);
            foreach (OrderPro pro in pro_list)
            {
                float realPrice = pro.GetRealPrice();
                price += realPrice;

                string proName = pro.Name;
                string elem1 = format(pro.GetSingleRealPrice());
                string elem2 = format(pro.Num);
                string elem3 = format(realPrice);
                string barcode = pro.Barcode;
                if (!TextUtils.isEmpty(barcode))
                {
                    proName += "/" + barcode;
                }
                lineFeed(proName, sb);
                endLine(sb, proName, TextFormatUtil);
                TextFormatUtil.addLineElement(elem1, 12f, 2).addLineElement(elem2, 12f, 2).addLineElement(elem3, 12f, 2).addLineElement("", 4f, 2);

                var proStr = TextFormatUtil.endLine();
                if (!mAppendLineFeed)
                {
                    proStr = proStr.Replace("\n", "");
                }
                sb.Append(proStr);
            }

            // The closing line shows the total, and the current cashier's number when one is
            // logged in.
            string count = "合计:" + format(trim(price));
            Staff curStaff = staff();
            if (curStaff != null)
            {
                count += "  " + "收银员:" + curStaff.no;
            }
            endLine(sb, count, TextFormatUtil);

            return sb.ToString();
        }

        /// <summary>
        /// Adds str as a single element (size 1, mode 0) and ends the line. It removes newlines
        /// unless mAppendLineFeed is set, appends the text to sb, and returns the same text so
        /// callers can also keep it in logs.
        /// </summary>
        private string endLine(System.Text.StringBuilder sb, string str, TextFormatUtil TextFormatUtil)
        {
            TextFormatUtil.addLineElement(str, 1f, 0);
            string res = TextFormatUtil.endLine();
            if (!mAppendLineFeed)
            {
                res = res.Replace("\n", "");
            }
            sb.Append(res);
            return res;
        }

        private void lineFeed(System.Text.StringBuilder sb)
        {
        }

        private void lineFeed(string above, System.Text.StringBuilder sb)
        {
        }

        /// <summary>
        /// Cuts amounts to two decimals through DecimalUtils.Trim before they are formatted.
        /// </summary>
        private static float trim(float price)
        {
            return DecimalUtils.Trim(price, 2);
        }

        private Staff staff()
        {
            return ShopConfigUtils.Get().GetCurStaff();
        }


        private string clearHangupOrderData(int size)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            endLine(sb, "清空挂起单" + " 数量：" + size, TextFormatUtil);
            return sb.ToString();
        }

        private string hangupOrderData()
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            endLine(sb, "挂起订单", TextFormatUtil);
            return sb.ToString();
        }

        private string delHangupOrderData()
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            endLine(sb, '删' + "除" + '挂' + '起' + '单', TextFormatUtil);
            return sb.ToString();
        }

        private string delOrderProData(OrderPro pro)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            endLine(sb, '删' + "除" + "商品:" + pro.Name, TextFormatUtil);
            return sb.ToString();
        }

        /// <summary>
        /// Puts the name and all the numbers on one line: name at size 32, then three elements of
        /// size 10 and a filler of size 2. The order lists use two lines per product instead.
        /// </summary>
        public string addOrderProData(OrderPro pro)
        {
            TextFormatUtil TextFormatUtil = new TextFormatUtil(lineByteSize);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            float price = pro.GetRealPrice();
            string proName = pro.Name;
            string elem1 = format(pro.GetSingleRealPrice());
            string elem2 = format(pro.Num);
            string elem3 = format(price);
            string barcode = pro.Barcode;
            if (!TextUtils.isEmpty(barcode))
            {
                proName = proName + "/" + barcode;
            }
            TextFormatUtil.addLineElement(proName, 32f, 0).addLineElement(elem1, 10f, 2).addLineElement(elem2, 10f, 2).addLineElement(elem3, 10f, 2).addLineElement("", 2f, 2);
            var proStr = TextFormatUtil.endLine();
            if (!mAppendLineFeed)
            {
                proStr = proStr.Replace("\n", "");
            }
            sb.Append(proStr);
            return sb.ToString();
        }

        public void OnMemberLogin(Member member)
        {
        }

        public void OnMemberLogout(Member member)
        {
        }

        /// <summary>
        /// Product events carry no order, so the current order is read from OrderManager.
        /// </summary>
        public void OnAddedPro(OrderPro pro)
        {
            addOrderPro(Order(), pro);
        }

        public void OnDelPro(OrderPro pro)
        {
            delOrderPro(Order(), pro);
        }

        private Order Order()
        {
            return OrderManager.Get().GetOrder();
        }


        public void OnEditPro(OrderPro pro)
        {
            editOrderPro(Order(), pro);
        }

        public void OnAddPayMethod(PayMethod payMethod)
        {
        }

        public void OnOrderDataChanged()
        {
        }


        public void OnPreFinish(Order order)
        {
        }

        public void OnFinish(Order order)
        {
            orderFinish(order);
        }

        public void OnClear(Order order)
        {
        }

        /// <summary>
        /// Only a manual clear shows the cleared-order notice; OnClear does nothing here.
        /// </summary>
        public void OnManualClear(Order order)
        {
            clearOrder(order);
        }

        public void OnPayError(PayMethod payMethod, string msg)
        {
        }

        public void OnUnregister(OrderEventWatcher watcher)
        {
        }
    }
}
