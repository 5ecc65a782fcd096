/*
 * Shows one date's orders or incoming payments in two switchable lists, and the list shown follows
 * the string in mMode. Orders come from the HTTP API in pages of 20, or from the local order DAO
 * when IsLoadLocal is set. Payments ("Waterbills") come from the API for a shop and date and are
 * filtered in memory. The search box takes physical keys or the on-screen FullKeyboard, and
 * OnEnter runs the search or opens a detail dialog. InitView wires the handlers and InitData
 * creates mList and WaterbillsList before the first load, because the paging callback clears
 * mList. InitData also registers the hotkeys.
 */
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools.Extension;
using RestSharp;
using Ride.module.database.dbhelper;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.window
{
    /// <summary>
    /// OrderListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderListWindow : BaseDialog
    {
        /// <summary>
        /// Orders for the current view: the local query result is assigned directly, while the
        /// paged server path clears and refills it. LoadOrderList's server path leaves it
        /// unchanged.
        /// </summary>
        public List<OnlineOrder> mList { get; set; }

        /// <summary>
        /// Date string from DateUtils.SimpleFormat, set to today at startup and by the date picker;
        /// every query uses it.
        /// </summary>
        public string mDate;
        /// <summary>
        /// Page count from the server's total_page; GoNext stops when mPage equals it. Local loads
        /// do not set it.
        /// </summary>
        public int mTotal_Page;
        /// <summary>
        /// Full, unfiltered payment list for mDate; SelectedWaterBills filters a copy and leaves
        /// this list unchanged.
        /// </summary>
        public List<Waterbills> WaterbillsList;
        /// <summary>
        /// Every mode branch compares against these two exact literals, so any other value matches
        /// no branch.
        /// </summary>
        public string mMode { get; set; } = "历史账单";
        /// <summary>
        /// Current server page, 1-based; GoNext and GoPrePrevious move it and CheckedHistoryOrder
        /// resets it.
        /// </summary>
        public int mPage = 1;

        /// <summary>
        /// When true, order loads read the local DAO instead of posting to the server. It is also
        /// passed to OrderDetailDialog.
        /// </summary>
        bool IsLoadLocal = false;
        public OrderListWindow(System.Windows.Window owner) : base(owner)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires list clicks, the on-screen keyboard, date changes, arrow-key navigation and the
        /// buttons; it holds no data.
        /// </summary>
        public override void InitView()
        {
            HideTitleBar();

            // Releasing a mouse button on an order row opens that order's detail dialog, the same
            // as pressing Enter on a selected row.
            MouseEventBinder.BindListBoxButtonUpEvent<OnlineOrder>(
                lvOrder,
                order =>
                {
                    ShowOrderDetail(order.no, order.getOrderType());
                }
            );

            // Marked handled so the press does not reach controls under the back button after the
            // window closes.
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            // Command keys from the on-screen keyboard; after each one, focus returns to the order
            // list even in payments mode.
            FullKeyboard.ActionFun = s => {

                switch (s)
                {
                    case "退格":
                        DeleteInput();
                        break;
                    case "确定":
                        OnEnter();
                        break;
                    case "清空":
                        this.crlSearch.Clear();
                        break;
                    case "收起":
                        FullKeyboard.Visibility = Visibility.Collapsed;
                        break;
                }
                lvOrder.Focus();
            };

            // Typed characters go to the end of the search box, not to the caret position.
            FullKeyboard.ActionInput = s => {
                this.crlSearch.AppendText(s);
                lvOrder.Focus();
            };
            crlSearch.SetValue(InfoElement.PlaceholderProperty, "订单");

            // Deselection events carry no added item and are ignored. A new date reloads the
            // current mode; history uses the unpaged LoadOrderList and leaves mPage as it is.
            DatePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>((sender, args) =>
            {
                DateTime date;
                if (args.AddedItems.Count > 0 && args.AddedItems[0] is DateTime args1)
                {
                    date = args1;
                }
                else
                {
                    return;
                }
                mDate = DateUtils.SimpleFormat(date);
                if (mMode.Equals("历史账单"))
                {
                    LoadOrderList(mDate);
                }
                if (mMode.Equals("到账明细"))
                {
                    QueryWaterBills(mDate);
                }
            });

            // Up moves from the date picker to the search box. Down moves to the current mode's
            // list, but only when it has rows.
            DatePicker.PreviewKeyDown += (sender, e) =>
            {
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    this.crlSearch.Focusable = true;
                    this.crlSearch.Focus();
                }
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    switch (mMode)
                    {
                        case "历史账单":
                            if (lvOrder.HasItems)
                            {
                                lvOrder.Focus();
                                lvOrder.Items.Refresh();
                            }
                            break;
                        case "到账明细":
                            if (lvWaterbills.HasItems)
                            {
                                lvWaterbills.Focus();
                                lvWaterbills.Items.Refresh();
                            }
                            break;
                        default:
                            break;
                    }


                }
            };

            // Sets the fuse flag before each key press so the hotkey manager handles it with the
            // flag on.
            this.crlSearch.PreviewKeyDown += (sender, args) =>
            {
                enableHotKeyFuse = true;
                this.EditTextOnPreviewKeyDown(sender, args);
            };

            // Left and Right arrows in the order list page backward and forward.
            this.lvOrder.PreviewKeyDown += (sender, e) =>
            {
                if (Keyboard.IsKeyDown(Key.Left)) GoPrePrevious();
                if (Keyboard.IsKeyDown(Key.Right)) GoNext();
            };

            Button_Previous.Click += (sender, e) =>
            {
                GoPrePrevious();
                e.Handled = true;
            };
            Button_Next.Click += (sender, e) =>
            {
                GoNext();
                e.Handled = true;
            };
            Button_MoveUp.Click += (sender, e) =>
            {
                GoMoveUp();
                e.Handled = true;
            };
            Button_MoveDown.Click += (sender, e) =>
            {
                GoMoveDown();
                e.Handled = true;
            };
            // Both tab buttons clear IsLoadLocal, so switching tabs goes back to server data even
            // after a local load.
            btShowBills.Click += (sender, e) =>
            {
                IsLoadLocal = false;
                CheckedAccountDetail();
                e.Handled = true;
            };
            btOrderList.Click += (sender, e) =>
            {
                IsLoadLocal = false;
                CheckedHistoryOrder();
                e.Handled = true;
            };
            // Switches to local data and loads every stored order for mDate, without changing the
            // mode or tab styling.
            this.btOrderListLocal.Click += (sender, e) =>
            {
                IsLoadLocal = true;
                LoadingLocalOrderList();
                e.Handled = true;
            };
            // Each time the keyboard is shown, ButtonGrid2 is made visible and ButtonGrid1 hidden;
            // the button text follows the state.
            btShowKeyBoard.Click += (sender, e) =>
            {
                if (this.FullKeyboard.Visibility != Visibility.Visible)
                {
                    FullKeyboard.ButtonGrid1.Visibility = Visibility.Collapsed;
                    FullKeyboard.ButtonGrid2.Visibility = Visibility.Visible;
                    FullKeyboard.Visibility = Visibility.Visible;
                    btShowKeyBoard.Content = "隐藏键盘";
                }
                else
                {
                    FullKeyboard.Visibility =Visibility.Collapsed;
                    btShowKeyBoard.Content = "调用键盘";
                }
                e.Handled=true;
            };
            //判断开启关闭显示键盘
            if (!LoginWindow.IsTouchModel)
            {
                // Without touch mode the on-screen keyboard button is hidden and the search box
                // takes focus at once.
                btShowKeyBoard.Visibility = Visibility.Collapsed;
                this.crlSearch.Focusable = true;
                this.crlSearch.Focus();
            }
            // The label shows the configured toggle key from MainShotCut, which is registered in
            // InitData.
            btShowBills.Content = "到账明细(" + MainShotCut.Get().OrderList + ")";

        }
        /// <summary>
        /// Every search-box key goes through the hotkey manager, so Enter, Up and Down reach
        /// OnEnter, Up and Down.
        /// </summary>
        private void EditTextOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e, enableHotKeyFuse);
        }
        /// <summary>
        /// Online, pending offline orders are synced first. Offline, the local button appears and
        /// loads use the DAO.
        /// </summary>
        protected override void InitData()
        {
            if (!@global.Global.sOfflineMode)
            {
                SyncOfflineOrderUtils.Get().SyncOfflineOrder();
            }
            else
            {
                btOrderListLocal.Visibility = Visibility.Visible;
                IsLoadLocal = true;
            }
            // Created before LoadingListOrder because the paging success callback calls
            // mList.Clear.
            mList = new List<OnlineOrder>();
            WaterbillsList = new List<Waterbills>();
            LoadingListOrder();

            // REPLACE overwrites any action already bound to the same key in this map.
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);

            map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);

            map.Put(Key.Q, () =>
            {
                this.crlSearch.Focusable = true;
                this.crlSearch.Focus();
            }, KeyAlreadyExistAction.REPLACE);

            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);

            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);

            // The configured shortcut toggles between the two modes through SeleteMode.
            map.Put(MainShotCut.Get().OrderList, SeleteMode, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }
        /// <summary>
        /// Starts at today, page 1, with isFirstLoad true, so the first result neither selects a
        /// row nor moves focus.
        /// </summary>
        public void LoadingListOrder()
        {
            mDate = DateUtils.SimpleFormat(DateTime.Now);
            PagingQueryOrder(mDate, 1,true);
        }
        /// <summary>
        /// Loads all local orders for mDate with no order-number filter on the UI thread, replacing
        /// mList.
        /// </summary>
        private void LoadingLocalOrderList()
        {
            RunOnUiThread(() =>
            {
                List<OnlineOrder> data = DaoManager.Get().OnlineOrderLocalDao().QueryAll(mDate,null);
                mList = data;
                lvOrder.ItemsSource = data;
                lvOrder.Items.Refresh();
            });

        }
        /// <summary>
        /// Toggles to whichever mode is not current.
        /// </summary>
        private void SeleteMode()
        {
            if (mMode.Equals("历史账单"))
            {
               CheckedAccountDetail();
            }
            else
            {
                CheckedHistoryOrder();
            }
        }
        /// <summary>
        /// Shows the order grid, swaps the tab colours and reloads page 1 of mDate.
        /// </summary>
        private void CheckedHistoryOrder()
        {
            mMode = "历史账单";
            ggOrderList.Visibility = Visibility.Visible;
            dgWaterBills.Visibility = Visibility.Collapsed;
            crlSearch.SetValue(InfoElement.PlaceholderProperty, "输入订单号搜索");
            btOrderList.Content = "历史账单";
            btShowBills.Content = "到账明细(" + MainShotCut.Get().OrderList + ")";
            btOrderList.Background = new SolidColorBrush() { Color = Color.FromRgb(30, 48, 73) };
            btShowBills.Background = Brushes.White;
            btOrderList.Foreground = Brushes.White;
            btShowBills.Foreground = new SolidColorBrush() { Color = Color.FromRgb(30, 48, 73) };
            // Switching back always starts again at page one.
            mPage = 1;
            PagingQueryOrder(mDate,1, false);
        }

        /// <summary>
        /// Shows the payments grid and reloads payments for mDate. mPage is left unchanged for a
        /// later switch back.
        /// </summary>
        private void CheckedAccountDetail()
        {
            mMode = "到账明细";
            ggOrderList.Visibility = Visibility.Collapsed;
            dgWaterBills.Visibility = Visibility.Visible;
            crlSearch.SetValue(InfoElement.PlaceholderProperty, "输入想要搜索的金额");
            btShowBills.Content = "到账明细";
            btOrderList.Content = "历史账单(" + MainShotCut.Get().OrderList + ")";

            btShowBills.Background = new SolidColorBrush() { Color = Color.FromRgb(30, 48, 73) };
            btOrderList.Background = Brushes.White;
            btShowBills.Foreground = Brushes.White;
            btOrderList.Foreground = new SolidColorBrush() { Color = Color.FromRgb(30, 48, 73) };
            QueryWaterBills(mDate);
        }
        /// <summary>
        /// Empty input restores the full list. Otherwise it keeps entries whose income_price
        /// contains the input, so "12" matches both "12.50" and "112.00".
        /// </summary>
        private void SelectedWaterBills(string input)
        {
            if (StringExtensions.IsEmpty(input))
            {
                lvWaterbills.ItemsSource = WaterbillsList;
                lvWaterbills.Items.Refresh();
                return;
            }
            // Filtering works on a copy; WaterbillsList itself keeps every entry for later
            // searches.
            List<Waterbills> items = WaterbillsList.ToList().Where(waterBills => waterBills.income_price.Contains(input)).ToList();
            lvWaterbills.ItemsSource = items;
            lvWaterbills.Items.Refresh();
        }
        /// <summary>
        /// Removes the last character. An empty box is left as it is, and one character clears the
        /// box.
        /// </summary>
        private void DeleteInput()
        {
            string text = this.crlSearch.Text;
            int length = text.Length;
            if (length == 1)
            {
                crlSearch.Clear();
            }
            else if (length > 1)
            {
                this.crlSearch.Text = text.Substring(0, length - 1);
            }
        }

        private string GetInputText()
        {
            return crlSearch.Text;
        }
        /// <summary>
        /// Equality against mTotal_Page is the only upper bound. After the request, the first row
        /// of the current list is selected.
        /// </summary>
        private void GoNext()
        {
            if (mPage == mTotal_Page) return;
            mPage++;
            PagingQueryOrder(mDate, mPage);
            PitchOnFirstOrder();
        }
        /// <summary>
        /// Page 1 is the lower bound; below it the call does nothing.
        /// </summary>
        private void GoPrePrevious()
        {
            if (mPage == 1) return;
            mPage--;
            PagingQueryOrder(mDate, mPage);
            PitchOnFirstOrder();
        }
        /// <summary>
        /// Moves selection up one row and clamps at 0, so index 3 becomes 2 and index 0 or -1 (no
        /// selection) becomes 0.
        /// </summary>
        private void GoMoveUp()
        {
           
                int _index = 0;
                int currentIndex = lvOrder.SelectedIndex;
                _index = (currentIndex - 1) >= 0 ? currentIndex - 1 : 0;
                lvOrder.SelectedIndex = _index;
                OnAutoScrollToCurrentItem(lvOrder, _index);
            
        }
        /// <summary>
        /// Moves selection down one row and clamps at the last row. With 5 rows, index 4 stays 4.
        /// On an empty list maxIndex is -1, so the index becomes -1.
        /// </summary>
        private void GoMoveDown()
        {
                int currentIndex = lvOrder.SelectedIndex;
                int maxIndex = lvOrder.Items.Count - 1;
                int _index = (currentIndex + 1) > maxIndex ? maxIndex : currentIndex + 1;
                lvOrder.SelectedIndex = _index;
                OnAutoScrollToCurrentItem(lvOrder, _index);
       
        }
        /// <summary>
        /// The bounds check skips scrolling for a null list or an index outside the items.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }


        /// <summary>
        /// On the first row of the current list, focus moves to the date picker. Otherwise the
        /// selection moves up one row.
        /// </summary>
        private void Up()
        {
            if (mMode.Equals("历史账单"))
            {
                // Focus() returns true only if the list got focus. At index 0 the second check
                // does nothing, so Up leaves the list instead of moving.
                if (lvOrder.Focus() && lvOrder.SelectedIndex == 0) this.DatePicker.Focus();
                if (lvOrder.SelectedIndex > 0)
                {
                    lvOrder.SelectedIndex--;
                }
            }
            if (mMode.Equals("到账明细"))
            {
                if (lvWaterbills.Focus() && lvWaterbills.SelectedIndex == 0) this.DatePicker.Focus();
                if (lvWaterbills.SelectedIndex > 0)
                {
                    lvWaterbills.SelectedIndex--;
                }
            }
        }
        /// <summary>
        /// From the search box Down goes to the date picker. Otherwise it advances one row in the
        /// current list and stops at the last row.
        /// </summary>
        private void Down()
        {
            if (this.crlSearch.IsFocused)
            {
                this.DatePicker.Focus();
            }
            else
            {
                switch (mMode)
                {
                    case "历史账单":
                        if (lvOrder.HasItems && lvOrder.SelectedIndex < lvOrder.Items.Count - 1)
                        {
                            lvOrder.SelectedIndex++;
                        }
                        break;
                    case "到账明细":
                        if (lvWaterbills.HasItems && lvWaterbills.SelectedIndex < lvWaterbills.Items.Count - 1)
                        {
                            lvWaterbills.SelectedIndex++;
                        }
                        break;
                }

            }
        }
        /// <summary>
        /// With text, it searches the current mode and then clears the box. With the date picker
        /// focused, it opens the picker. Otherwise, in history mode, it opens the selected order.
        /// </summary>
        private void OnEnter()
        {
            if (StringExtensions.NotEmpty(this.crlSearch.Text))
            {
                String input = GetInputText();
                if (mMode.Equals("历史账单"))
                {

                    LoadOrderList(mDate, input);
                    // Reads the list's row count right after LoadOrderList is called, then chooses
                    // between selecting the first row and refocusing the search box.
                    int count = lvOrder.Items.Count;
                    if (count >= 1) PitchOnFirstOrder();
                    else if (count == 0) this.crlSearch.Focus();
                }
                if (mMode.Equals("到账明细"))
                {
                    SelectedWaterBills(input);
                }
                this.crlSearch.Clear();

            }
            else if (DatePicker.IsFocused)
            {
                this.DatePicker.Show();
            }
            else
            {
                if (mMode.Equals("历史账单"))
                {
                    if (lvOrder.SelectedItem is OnlineOrder order)
                    {
                        ShowOrderDetail(order.no, order.getOrderType());
                    }
                }

            }

        }
        /// <summary>
        /// Clears the search box, then opens a modal dialog picked by order type. The "充值单" type
        /// gets the recharge dialog and every other type gets OrderDetailDialog. Closing either
        /// reloads mDate unpaged and unfiltered.
        /// </summary>
        private void ShowOrderDetail(string no, string type)
        {
            crlSearch.Clear();
            BaseDialog baseDialog;
            switch (type)
            {
                case "充值单":
                    
                    baseDialog = new RechargeOrderDetailDialog(this, no, type);
                    baseDialog.Closed += (sender, args) =>
                    {
                        LoadOrderList(mDate);
                    };
                    baseDialog.ShowDialog();
                    break;
                default:
                    baseDialog = new OrderDetailDialog(this, no, type,IsLoadLocal);
                    baseDialog.Closed += (sender, args) =>
                    {
                        LoadOrderList(mDate);
                    };
                    baseDialog.ShowDialog();
                    break;
            }
        }
        /// <summary>
        /// Local mode queries the DAO with the code. Server mode posts the date and, if given, the
        /// number, and shows the result without paging. Neither path updates mTotal_Page; only the
        /// local path sets mList.
        /// </summary>
        private void LoadOrderList(string date, String code = null)
        {
           
            if (IsLoadLocal)
            {
                RunOnUiThread(() =>
                {
                    List<OnlineOrder> data = DaoManager.Get().OnlineOrderLocalDao().QueryAll(date, code);
                    mList = data;
                    lvOrder.ItemsSource = data;
                    lvOrder.Items.Refresh();
                });
            }
            else
            {
                // The "no" parameter is sent only when code is not null.
                ParamsMap _params = code == null ? new ParamsMap().Put("date", date) : new ParamsMap().Put("date", date).Put("no", code);

                HttpRequester.Post<OrderListResult>(ApiClient.HISTORY_ORDER_LIST, _params, data =>
                {
                    //因为是Tab 会一直加载 又取消order 这里做关闭判断

                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        var list = data.list;
                        //存在list订单 模糊匹配 code不为空 

                        if (list != null && list.Count > 0 && StringExtensions.NotEmpty(code))
                        {
                            // A non-empty code also filters on the client by substring, so code
                            // "123" keeps order numbers "A1234" and "9123".
                            List<OnlineOrder> orders = data.list.ToList().Where(order => order.no.Contains(code)).ToList();
                            lvOrder.ItemsSource = orders;
                        }
                        else
                        {
                            lvOrder.ItemsSource = data.list;
                        }
                        PitchOnFirstOrder();
                    }
                    else
                    {
                        ToastWaring(data.getErrMsg(), 2);
                    }
                }, err =>
                {
                    if (isClosed) return;
                    ToastWaring(err, 2);
                });
            }


        }

        /// <summary>
        /// Local mode ignores page and loads every local order for the date. Server mode requests
        /// one page of 20 and stores the page count.
        /// </summary>
        private void PagingQueryOrder(string date, int page = 1, bool isFirstLoad = false)
        {
            if (IsLoadLocal)
            {

                // Unlike LoadingLocalOrderList, this runs directly on the calling thread.
                List<OnlineOrder> data = DaoManager.Get().OnlineOrderLocalDao().QueryAll(date,null);
                mList = data;
                lvOrder.ItemsSource = data;
                lvOrder.Items.Refresh();
   
            }
            else
            {
                // The limit of 20 here sets the page size that mTotal_Page counts in.
                ParamsMap _params = new ParamsMap().Put("date", date).Put("page",page).Put("limit",20);
                HttpRequester.Post<OrderListResult>(ApiClient.HISTORY_ORDER_LIST, _params, data =>
                {
                    //因为是Tab 会一直加载 又取消order 这里做关闭判断

                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        // mList is cleared and refilled in place rather than replaced, so the list
                        // object stays the same.
                        mList.Clear();
                        mList.AddRange(data.list);
                        mTotal_Page = data.total_page;
                        lvOrder.ItemsSource = data.list;
                        // Skipped on the first load, so opening the window does not select an
                        // order or move focus.
                        if (!isFirstLoad) PitchOnFirstOrder();
                    }
                    else
                    {
                        ToastWaring(data.getErrMsg(), 2);
                    }
                }, err =>
                {
                    if (isClosed) return;
                    ToastWaring(err, 2);
                });
            }  
        }

        /// <summary>
        /// Posts the date and the configured shop id, and on success replaces the payment list and
        /// selects its first row. Callbacks return early once the window is closed.
        /// </summary>
        private void QueryWaterBills(string date)
        {
            string shopId = ShopConfigUtils.Get().GetShopId();
            ParamsMap _params = new ParamsMap();
            _params.Put("date", date);
            _params.Put("shopId", shopId);
            HttpRequester.Post<WaterBillsListResult>(ApiClient.MOBILE_PAYLIST_PAGING, _params, data =>
            {
                //因为是Tab 会一直加载 又取消order 这里做关闭判断

                if (isClosed) return;
                if (data.IsSucceed())
                {
                    // Clear empties the previous list object before the field is pointed at the
                    // new result.
                    WaterbillsList.Clear();
                    WaterbillsList = data.result;
                    lvWaterbills.ItemsSource = WaterbillsList;
                    lvWaterbills.Items.Refresh();
                    PitchOnFirstOrder();
                }
                else
                {
                    ToastWaring(data.getErrMsg(), 2);
                }
            }, err =>
            {
                if (isClosed) return;
                ToastWaring(err, 2);
            });
        }
        //默认选中第一个订单
        private void PitchOnFirstOrder()
        {
            // If the current list has rows, it selects the first one, focuses the list and makes
            // the search box unfocusable. Otherwise it makes the search box focusable and focuses
            // it. Only the search hotkey, the date picker's Up key and an empty list make it
            // focusable again.
            switch (mMode)
            {
                case "历史账单":
                    if (lvOrder.HasItems)
                    {
                        this.crlSearch.Focusable = false;
                        lvOrder.Focus();
                        lvOrder.SelectedIndex = 0;
                    }
                    else
                    {
                        this.crlSearch.Focusable = true;
                        this.crlSearch.Focus();
                    }
                    break;
                case "到账明细":
                    if (lvWaterbills.HasItems)
                    {
                        this.crlSearch.Focusable = false;
                        lvWaterbills.Focus();
                        lvWaterbills.SelectedIndex = 0;
                    }
                    else
                    {
                        this.crlSearch.Focusable = true;
                        this.crlSearch.Focus();
                    }
                    break;

            }

        }
        #region 弹出对话框时 使Growl失活 消失
        /// <summary>
        /// While this window is active, Growl messages go to its GrowlPanel.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        /// <summary>
        /// Deactivation releases GrowlPanel as the Growl parent.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
        #endregion
    }
}
