/*
 * Shows the store's pending delivery orders in a keyboard-driven list that is fetched from the
 * server and narrowed by status tab, by order source and by a typed search. Status tabs re-query
 * the server through QueryOrderDelivery. The four source toggles and the search box filter the
 * last response, mOrderDeliveryList, locally into mNowOrderDeliveryList, which is what the list
 * shows. Typed letters, digits and dots go into the search box, Up/Down move the selection, and
 * Enter or a click opens the selected order's detail dialog, after which the current tab reloads.
 * One action confirms every waiting order and prints the returned tickets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HandyControl.Controls;
using HandyControl.Data;
using Ride.hardware.printer;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.window
{
    /// <summary>
    /// ThirdPartyLogisticsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ThirdPartyLogisticsDialog : BaseDialog
    {
        /// <summary>
        /// Full order list from the latest successful server response; the source toggles and the
        /// search filter from this list, never from the displayed one.
        /// </summary>
        public List<OrderDelivery> mOrderDeliveryList { get; set; }
        /// <summary>
        /// Subset currently shown; it is rebuilt whenever a toggle, a search or a server reply
        /// changes the view.
        /// </summary>
        public List<OrderDelivery> mNowOrderDeliveryList { get; set; }

        /// <summary>
        /// Current status tab label, sent as the server-side filter; it starts empty, which matches
        /// no case in SetOrderStaticStyle, so no tab is highlighted until one is clicked.
        /// </summary>
        public string status { get; set; } = "";
        /// <summary>
        /// The four source flags all start true, so every source is shown until its toggle is
        /// clicked.
        /// </summary>
        public bool isOnLineOrde = true;
        public bool isInStoreOrder = true;
        public bool isThirdPartyOrder = true;
        public bool isOutsideOrder = true;
        /// <summary>
        /// Background for an enabled source toggle; UnSelected is the background for a disabled
        /// one, and SetDealWithStyle picks between them.
        /// </summary>
        public SolidColorBrush Selected = new SolidColorBrush() { Color = Color.FromRgb(21, 119, 255) };
        public SolidColorBrush UnSelected = new SolidColorBrush() { Color = Color.FromRgb(217, 217, 217) };

        public ThirdPartyLogisticsDialog(System.Windows.Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mOrderDeliveryList = new List<OrderDelivery>();
            mNowOrderDeliveryList = new List<OrderDelivery>();

            // Loads the first page of orders with no status filter before any tab is chosen.
            QueryOrderDelivery();

            // Dialog-level hotkeys; each Put passes REPLACE for the case where a key is already in
            // the map.
            var map = new Map <Key,System.Action >();

            map.Put(Key.Escape, () =>
            {
                Close();
            },  KeyAlreadyExistAction.REPLACE);

          

            // Backspace edits the search box even when focus is on the list.
            map.Put(Key.Back,() =>
                {
                    BackSpace();
                }
                , KeyAlreadyExistAction.REPLACE);

            map.Put(Key.Return,() =>
                {
                    OnEnter();
                }
                , KeyAlreadyExistAction.REPLACE);


            // Q confirms all waiting orders, the same action as the accept-all button.
            map.Put(Key.Q,() =>
                {
                    AcceptAllOrder();
                }
                 , KeyAlreadyExistAction.REPLACE);

            // The order-history key comes from the shared shortcut settings, and InitView writes
            // the same key into the history button's label.
            map.Put(MainShotCut.Get().OrderList, () => { new OrderListWindow(this).ShowDialog(); }, KeyAlreadyExistAction.REPLACE);

            // The map only takes effect once it is registered for this window.
            HotKeyManager.Get().Register(this, map);


        }

        public override void InitView()
        {
            // Every click handler marks the event handled so the mouse-down does not also reach
            // the controls underneath.
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
        }
            );

            ViewOnClick.OnClickDown(gClose, (sender, e) =>
            {
                Close();
                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(gAcceptAllOrder, (sender, e) =>
            {
                AcceptAllOrder();

                e.Handled = true;
            }
            );



            ViewOnClick.OnClickDown(gOrderHistory, (sender, e) =>
            {
                new OrderListWindow(this).ShowDialog();

                e.Handled = true;
            }
            );

            // The four source toggles flip local filters and never call the server.
            ViewOnClick.OnClickDown(ggOutsideOrder, (sender, e) =>
            {
                ClickOutsideOrder();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggInStoreOrder, (sender, e) =>
            {
                ClickInStoreOrder();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggThirdPartyOrder , (sender, e) =>
            {
                ClickThirdPartyOrder();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggOnLineOrder, (sender, e) =>
            {
                ClickOnLineOrde();

                e.Handled = true;
            }
            );

            // The six status tabs each set status and reload from the server.
            ViewOnClick.OnClickDown(ggAllOrder, (sender, e) =>
            {
                ClickAllOrder();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggWaitSure, (sender, e) =>
            {
                ClickWaitSure();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggMaking, (sender, e) =>
            {
                ClickMaking();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggWaitPut, (sender, e) =>
            {
                ClickWaitPut();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggDispatching, (sender, e) =>
            {
                ClickeDispatching();

                e.Handled = true;
            }
            );

            ViewOnClick.OnClickDown(ggAfterSale, (sender, e) =>
            {
                ClickAfterSale();

                e.Handled = true;
            }
            );

            lvOrderDelivery.PreviewMouseLeftButtonDown += (sender, args) =>
            {
                // Finds the ListBoxItem that contains the clicked element; a click on empty list
                // space yields null and is ignored.
                var item = ItemsControl.ContainerFromElement(lvOrderDelivery, args.OriginalSource as DependencyObject) as ListBoxItem;
                if (null == item)
                {
                    return;
                }
                // Selecting first is required because OnEnter opens whatever SelectedItem is, so a
                // single click opens that order's details.
                item.IsSelected = true;

                OnEnter();

                // Handling the preview stops the ListBox from applying its own selection logic on
                // top of this one.
                args.Handled = true;
            };

            lvOrderDelivery.PreviewKeyDown += (sender, args) =>
            {
                // Arrow keys are handled manually and marked handled so the ListBox's built-in
                // navigation does not move the selection a second time.
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    Up();
                    args.Handled = true;
                }

                if (Keyboard.IsKeyDown(Key.Down))
                {
                    Down();
                    args.Handled = true;
                }

            };

            crlSearch.TextChanged += (sender, args) =>
            {
                string key = crlSearch.Text;

                // An emptied search box returns early, so the list keeps showing the last search
                // result until another filter or query rebuilds it.
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }
                else
                {
                    QueryOrderByNoOrCodeOrDayNum(key);
                }
            };

       

            tbOrderHistory.Text = $"历史订单({MainShotCut.Get().OrderList})";

        }

        /// <summary>
        /// Moves the selection one row up; with no selection (index -1) nothing happens, and at row
        /// 0 it stays put.
        /// </summary>
        public void Up()
        {
            lvOrderDelivery.Focus();

            int nowIndex = lvOrderDelivery.SelectedIndex;
            if (nowIndex == 0)
            {
                return;
            }

            if (nowIndex > 0)
            {
                nowIndex--;
                lvOrderDelivery.SelectedIndex = nowIndex;
                OnAutoScrollToCurrentItem(lvOrderDelivery, nowIndex);
            }
        }

        /// <summary>
        /// Moves the selection one row down; with no selection (index -1) and 3 items, -1 is below
        /// 2, so it becomes 0 and the first row is selected.
        /// </summary>
        private void Down()
        {
            if (!lvOrderDelivery.HasItems)
            {
                return;
            }

            lvOrderDelivery.Focus();

            int nowIndex = lvOrderDelivery.SelectedIndex;

            var count = lvOrderDelivery.Items.Count;

            // Stops at the last row, for example index 2 of 3 items.
            if (nowIndex >= count - 1)
            {
                return;
            }

            if (nowIndex < count)
            {
                nowIndex++;
                lvOrderDelivery.SelectedIndex = nowIndex;
                OnAutoScrollToCurrentItem(lvOrderDelivery, nowIndex);
            }
        }

        /// <summary>
        /// Scrolls only when index is within 0 to Items.Count - 1, so out-of-range indexes are
        /// ignored.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (null != listBox && null != listBox.Items)
            {
                if (listBox.Items.Count > index && index >= 0)
                    listBox.ScrollIntoView(listBox.Items[index]);
            }
        }

        /// <summary>
        /// Catches typed characters for the whole dialog so the user can search without first
        /// focusing the search box.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            var input = e.Text;
            if (Append(input))
            { //处理过按键
                // Marking the input handled keeps the character from also reaching the focused
                // control, so it is entered once.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Appends letters, digits or a dot (or anything when force is set) to the search box;
        /// appending raises TextChanged, which runs the local search.
        /// </summary>
        private bool Append(string input, bool force = false)
        {
            if (force || InputUtils.isLetterOrDigit(input) || input.Equals("."))
            {
                crlSearch.AppendText(input);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the last character of the search text; "A12" becomes "A1", and a single
        /// character clears the box.
        /// </summary>
        public void BackSpace()
        {
            string originText = crlSearch.Text;
            var count = originText.Length;
            switch (count)
            {
                case 0:
                    return;
                case 1:
                    crlSearch.Clear();
                    return;
                default:
                    crlSearch.Text = originText.Substring(0, (count - 1));
                    return;
            }
        }

        /// <summary>
        /// Opens the details of the selected order, passing its no and type; with nothing selected,
        /// or a selection that is not an OrderDelivery, it does nothing.
        /// </summary>
        public void OnEnter()
        {
            

            object SelectedItem = lvOrderDelivery.SelectedItem;

           if( SelectedItem is OrderDelivery Orderinfo)
            {
                string orderno = Orderinfo.no;
                string type = Orderinfo.type;

                var detailDialog = new OrderDetailedInformationDialog(this, orderno, type);
                // After the detail dialog closes, the order may have changed state, so the current
                // tab is re-highlighted and reloaded; "全部" is sent as an empty status so no status
                // filter reaches the server.
                detailDialog.Closed += (sender, args) =>
                {
                    SetOrderStaticStyle(status);
                    QueryOrderDelivery(status == "全部" ? "" : status);
                };
                detailDialog.ShowDialog();
            
            }

          
        }

        /// <summary>
        /// Two chained requests: the first fetches the numbers of orders waiting to be handled, and
        /// the second confirms them all and returns print data for each confirmed order.
        /// </summary>
        public void AcceptAllOrder()
        {
            // The notify call passes a null failure callback, so an error at this step shows no
            // toast.
            HttpRequester.Post(ApiClient.MAIL_NOTIFY, Map(), (WaitDealOrderNotifyResult d) =>
            {
                if (!d.IsSucceed())
                {
                    return;
                }

                // Delivery and dine-in numbers are joined into one comma-separated list, for
                // example "A1,A2" and "B1" become "A1,A2,B1".
                var noList = d.order_delivery_nos + "," + d.order_dinner_nos;
                var noBody = Map().Put("no", noList).Put("op", "confirm");
                HttpRequester.Post(ApiClient.ORDER_DELIVERY_OP, noBody, (OneClickToOrderResult data) =>
                {
                    // The reply can arrive after the dialog is closed, so nothing is done in that
                    // case.
                    if (isClosed) return;

                    if (!data.IsSucceed())
                    {
                        return;
                    }

                    if (data.dinner_detail.Count > 0)
                    {
                        // Dine-in orders are formatted with InStoreOrderFormat and printed through
                        // the print manager.
                        foreach (var printData in data.dinner_detail.Select(InStoreOrderFormat.PrintFormat))
                        {
                            PrintManager.Get().PrintPrintData(printData, false);
                        }
                    }


                    if (data.delivery_detail.Count > 0 || data.third_detail.Count > 0)
                    {

                        // Delivery and third-party orders share one print path through
                        // WaitDealOrderUtils, using the print data the server sent with each
                        // order.
                        var printList = new List<ThirdOrDelivery>();

                        printList.AddRange(data.delivery_detail);
                        printList.AddRange(data.third_detail);

                        foreach (var printdata in printList)
                        {
                            WaitDealOrderUtils.Print(printdata.print_data, false);
                        }
                    }


                   

                }, (string err) =>
                {
                    if (isClosed) return;

                    ToastWaring(err);
                });
            }, null);
        }




        private void ClickAllOrder()
        {
            status = "全部";
            // The accept-all button is visible only on the "全部" and "待确认" tabs; the other tabs
            // hide it.
            gAcceptAllOrder.Visibility = Visibility.Visible;
            SetOrderStaticStyle(status);
            // The all tab queries with no status, so the server applies no status filter.
            QueryOrderDelivery();
        }

        private void ClickWaitSure()
        {
            status = "待确认";
            gAcceptAllOrder.Visibility = Visibility.Visible;
            SetOrderStaticStyle(status);
            QueryOrderDelivery(status);
        }

        private void ClickMaking()
        {
            status = "制作中";
            gAcceptAllOrder.Visibility = Visibility.Hidden;
            SetOrderStaticStyle(status);
            QueryOrderDelivery(status);
        }

        private void ClickWaitPut()
        {
            status = "待提货";
            gAcceptAllOrder.Visibility = Visibility.Hidden;
            SetOrderStaticStyle(status);
            QueryOrderDelivery(status);
        }

        private void ClickeDispatching()
        {
            status = "配送中";
            gAcceptAllOrder.Visibility = Visibility.Hidden;
            SetOrderStaticStyle(status);
            QueryOrderDelivery(status);
        }

        private void ClickAfterSale()
        {
            status = "待售后";
            gAcceptAllOrder.Visibility = Visibility.Hidden;
            SetOrderStaticStyle(status);
            QueryOrderDelivery(status);
        }

        /// <summary>
        /// Each source toggle flips its flag, repaints its button with the matching label and
        /// rebuilds the displayed list from the cached response.
        /// </summary>
        private void ClickOnLineOrde()
        {
            isOnLineOrde = !isOnLineOrde;
            SetDealWithStyle("线上商城订单", isOnLineOrde);
            SetNowShowOrder();
        }

        private void ClickInStoreOrder()
        {
            isInStoreOrder = !isInStoreOrder;
            SetDealWithStyle("店内待处理", isInStoreOrder);
            SetNowShowOrder();
        }

        private void ClickThirdPartyOrder()
        {
            isThirdPartyOrder = !isThirdPartyOrder;
            SetDealWithStyle("第三方订单", isThirdPartyOrder);
            SetNowShowOrder();
        }

        private void ClickOutsideOrder()
        {
            isOutsideOrder = !isOutsideOrder;
            SetDealWithStyle("外送待处理",isOutsideOrder);
            SetNowShowOrder();
        }

        /// <summary>
        /// Builds the shown list by concatenating the enabled source groups in a fixed order (mall,
        /// in-store, third-party, outside), so rows are grouped by source rather than kept in
        /// server order.
        /// </summary>
        public void SetNowShowOrder()
        {
            mNowOrderDeliveryList = new List<OrderDelivery>();

            if (isOnLineOrde)
                mNowOrderDeliveryList.AddRange(mOrderDeliveryList.Where(orderDelivery => orderDelivery.isMallOrder()).ToList());
            if (isInStoreOrder)
                mNowOrderDeliveryList.AddRange(mOrderDeliveryList.Where(orderDelivery => orderDelivery.isInStoreOrder()).ToList());
            if (isThirdPartyOrder)
                mNowOrderDeliveryList.AddRange(mOrderDeliveryList.Where(orderDelivery => orderDelivery.isThirdPartyOrder()).ToList());
            if (isOutsideOrder)
                mNowOrderDeliveryList.AddRange(mOrderDeliveryList.Where(orderDelivery => orderDelivery.isOutsideOrder()).ToList());

            // The list is assigned and then refreshed so the view redraws even when the same list
            // instance is bound again.
            lvOrderDelivery.ItemsSource = mNowOrderDeliveryList;
            lvOrderDelivery.Items.Refresh();

            SeceltFirst();
        }


        /// <summary>
        /// Local search over the full cached list, ignoring the source toggles: an order matches
        /// when its code, no or day_serial_num contains the key as a case-sensitive substring, for
        /// example "12" matches no "A1203".
        /// </summary>
        public void QueryOrderByNoOrCodeOrDayNum(string key)
        {
            mNowOrderDeliveryList = new List<OrderDelivery>();

            foreach (var orderDelivery in mOrderDeliveryList.Where(order => (order.code.NotEmpty() && order.code.Contains(key))
             || (order.no.NotEmpty() && order.no.Contains(key))
             || (order.day_serial_num.NotEmpty() && order.day_serial_num.Contains(key)
             )))
            {
                mNowOrderDeliveryList.Add(orderDelivery);
            }

            lvOrderDelivery.ItemsSource = mNowOrderDeliveryList;
            lvOrderDelivery.Items.Refresh();

            SeceltFirst();
        }

        /// <summary>
        /// Sends status only when it is non-empty; a non-empty keyword replaces it, so keyword
        /// search and status filter are never sent together.
        /// </summary>
        private void QueryOrderDelivery(string status = "", string keyWord = "", string no = "", string tel = "")
        {
            var map = Map();

            if (status.NotEmpty())
            {
                map.Put("status", status);               
            }

            if (keyWord.NotEmpty())
            {
                map.Put("keyword", keyWord);
                map.Remove("status");
            }

            HttpRequester.Post(ApiClient.ORDER_DELIVERY_LIST, map, (OrderDeliveryResult data) =>
            {
                // Replies that arrive after the dialog has closed are dropped, so closed controls
                // are not updated.
                if (isClosed) return;

                if (data.IsSucceed())
                {
                    mOrderDeliveryList = data.List;
                    // mNowOrderDeliveryList holds the response's orders minus those from sources
                    // that are turned off, until a source toggle or a search replaces it.
                    mNowOrderDeliveryList = mOrderDeliveryList.Where(o => (isOnLineOrde || !o.isMallOrder())
                        && (isInStoreOrder || !o.isInStoreOrder())
                        && (isThirdPartyOrder || !o.isThirdPartyOrder())
                        && (isOutsideOrder || !o.isOutsideOrder())).ToList();
                    // The view is bound to a copy, so later reassignments of mNowOrderDeliveryList
                    // do not change the bound items.
                    lvOrderDelivery.ItemsSource = new List<OrderDelivery>(mNowOrderDeliveryList);
                    lvOrderDelivery.Items.Refresh();

                    SeceltFirst();
                }
                else
                {
                    // A reply that reports failure leaves the previous list on screen and only
                    // shows the server's error message.
                    ToastWaring(data.getErrMsg());
                }

            }, (string err) =>
            {
                if (isClosed) return;

                ToastWaring(err);
            });
        }


        /// <summary>
        /// Focuses the list and selects row 0 so Up/Down and Enter work right away; an empty list
        /// is left untouched.
        /// </summary>
        public void SeceltFirst()
        {
            if (!lvOrderDelivery.HasItems)
            {
                return;
            }

            lvOrderDelivery.Focus();//将焦点切换到listview上
            lvOrderDelivery.SelectedIndex = 0;//默认选择第一个
        }


        /// <summary>
        /// Highlights the chosen status tab at full opacity and dims the other five to 0.4; a name
        /// that matches no case, such as the initial empty status, changes nothing.
        /// </summary>
        public void SetOrderStaticStyle(string name)
        {

            switch (name)
            {
                case "全部":
                    bdAllOrder.Opacity = 1;
                    bdWaitSure.Opacity = bdMaking.Opacity = bdWaitPut.Opacity = bdDispatching.Opacity = bdAfterSale.Opacity = 0.4;
                    break;
                case "待确认":
                    bdWaitSure.Opacity = 1;
                    bdAllOrder.Opacity = bdMaking.Opacity = bdWaitPut.Opacity = bdDispatching.Opacity = bdAfterSale.Opacity = 0.4;
                    break;
                case "制作中":
                    bdMaking.Opacity = 1;
                    bdAllOrder.Opacity = bdWaitSure.Opacity = bdWaitPut.Opacity = bdDispatching.Opacity = bdAfterSale.Opacity = 0.4;
                    break;
                case "待提货":
                    bdWaitPut.Opacity = 1;
                    bdAllOrder.Opacity = bdMaking.Opacity = bdWaitSure.Opacity = bdDispatching.Opacity = bdAfterSale.Opacity = 0.4;
                    break;
                case "配送中":
                    bdDispatching.Opacity = 1;
                    bdAllOrder.Opacity = bdMaking.Opacity = bdWaitPut.Opacity = bdWaitSure.Opacity = bdAfterSale.Opacity = 0.4;
                    break;
                case "待售后":
                    bdAfterSale.Opacity = 1;
                    bdAllOrder.Opacity = bdMaking.Opacity = bdWaitPut.Opacity = bdDispatching.Opacity = bdWaitSure.Opacity = 0.4;
                    break;
            }
        }


        /// <summary>
        /// Colours one source toggle by label; the labels must match those passed by the Click
        /// methods, or no button is repainted.
        /// </summary>
        public void SetDealWithStyle(string name,bool isUsed)
        {

            switch (name)
            {
                case "外送待处理":
                    bdOutsideOrder.Background = isUsed ? Selected : UnSelected;
                    break;
                case "店内待处理":
                    bdInStoreOrder.Background = isUsed ? Selected : UnSelected;
                    break;
                case "第三方订单":
                    bdThirdPartyOrder.Background = isUsed ? Selected : UnSelected;
                    break;
                case "线上商城订单":
                    bdOnLineOrder.Background = isUsed ? Selected : UnSelected;
                    break;           
            }
        }




        /// <summary>
        /// While this dialog is active, HandyControl Growl notifications such as the ToastWaring
        /// messages appear in its own GrowlPanel.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            Growl.SetGrowlParent(this.GrowlPanel, true);

        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Releases the panel on deactivation, so notifications can go back to another window.
            Growl.SetGrowlParent(this.GrowlPanel, false);
        }

    }
   
}
