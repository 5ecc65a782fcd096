/*
 * Shows a shop's inventory records in three tabs (purchase orders, stock edits and inventory
 * orders), one page at a time from the server, and opens a detail dialog for a clicked row. Tab
 * toggles, the search box, the page buttons and an on-screen keypad all end in LoadingData.
 * LoadingData reads which tab is checked, the search text and NowPage, and posts to the matching
 * list endpoint. On success, the callback writes the list and the server's current and last page
 * back into NowPage, TotalPage and the page boxes. Because of that write-back, every later page
 * step works from the page the server reported.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Controls;
using Ride.module.runnable;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using TextBox = System.Windows.Controls.TextBox;

namespace Ride.view.dialog
{
    /// <summary>
    /// InventoryRecordsFragment.xaml 的交互逻辑
    /// </summary>
    public partial class InventoryRecordsFragment : BaseUserControl, KeyboardEventListener
    {
        /// <summary>
        /// Current and last page. TotalPage starts at 1, so paging forward is blocked until the
        /// first successful load replaces it with last_page.
        /// </summary>
        int NowPage = 1;
        int TotalPage = 1;

        public InventoryRecordsFragment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the default tab's first page, then registers this control with crlKeyboard so its
        /// key presses reach the KeyboardEventListener methods below.
        /// </summary>
        protected override void  InitData() {
            LoadingData();

            crlKeyboard.SetListener(this);
        }

        protected override void  InitView() {
            // The three tab handlers work the same way: check one tab and uncheck the other two,
            // reset to page 1, reload, and show only that tab's grid. IsChecked must be set before
            // LoadingData, because LoadingData picks the endpoint and the list from IsChecked.
            tbInStockRecord.Click += (sender, args) =>
            {
                tbInStockRecord.IsChecked = true;
                tbStockAdjustRecord.IsChecked = tbStockCheckRecord.IsChecked = false;

                NowPage = 1;
                LoadingData();
                gInStockRecordInfo.Visibility = Visibility.Visible;
                gStockAdjustRecordInfo.Visibility = gStockCheckRecordInfo.Visibility = Visibility.Collapsed;

                args.Handled = true;
            };

            tbStockAdjustRecord.Click += (sender, args) =>
            {
                tbStockAdjustRecord.IsChecked = true;
                tbInStockRecord.IsChecked = tbStockCheckRecord.IsChecked = false;

                NowPage = 1;
                LoadingData();
                gStockAdjustRecordInfo.Visibility = Visibility.Visible;
                gInStockRecordInfo.Visibility = gStockCheckRecordInfo.Visibility = Visibility.Collapsed;

                args.Handled = true;
            };

            tbStockCheckRecord.Click += (sender, args) =>
            {
                tbStockCheckRecord.IsChecked = true;
                tbStockAdjustRecord.IsChecked = tbInStockRecord.IsChecked = false;

                NowPage = 1;
                LoadingData();
                gStockCheckRecordInfo.Visibility = Visibility.Visible;
                gStockAdjustRecordInfo.Visibility = gInStockRecordInfo.Visibility = Visibility.Collapsed;

                args.Handled = true;
            };

            ViewOnClick.OnClickDown(bdEnter, (sender, args) =>
            {
                // The Search button resets NowPage and the page box, then confirms, since
                // OnClickConfirm reads the number shown in the page box, not NowPage.
                NowPage = 1;
                tbNowPage.Text = NowPage.ToString();
                OnEnter();
                args.Handled = true;
            });

            // Only non-empty text schedules a reload. Clearing the box, including through
            // BackSpace, leaves the current rows in place. The reload goes through
            // TaskManager.CoverTask with the value 400 and the key "LoadingData". The callback
            // then passes LoadingData to RunOnUiThread, because LoadingData reads and writes
            // controls.
            crlSearch.TextChanged += (sender, args) =>
            {
                if (StringExtensions.NotEmpty(crlSearch.Text)) {
                    TaskManager.CoverTask(() => {
                        NowPage = 1;
                        RunOnUiThread(LoadingData);
                    }, 400, "LoadingData");
                }
                args.Handled = true;
            };

            rbEnterNewPage.Click += (sender, args) =>
            {
                OnClickConfirm();
                args.Handled = true;
            };

            btUpPage.Click += (sender, args) =>
            {
                UpPage();
                args.Handled = true;
            };

            btDownPage.Click += (sender, args) =>
            {
                DownPage();
                args.Handled = true;
            };
        }

        /// <summary>
        /// Steps back one page and reloads. It does nothing on page 1, so NowPage never drops below
        /// 1.
        /// </summary>
        void UpPage() {
            if (NowPage > 1) {
                NowPage--;
                tbNowPage.Text = NowPage.ToString();
                LoadingData();
            }
        }

        /// <summary>
        /// Steps forward one page and reloads, but only while NowPage &lt; TotalPage. For example,
        /// on page 3 of 3 nothing happens.
        /// </summary>
        void DownPage() {
            if (NowPage < TotalPage) {
                NowPage++;
                tbNowPage.Text = NowPage.ToString();
                LoadingData();
            }
        }

        /// <summary>
        /// True right after the page keypad opens, so the first digit replaces the page box text
        /// instead of being appended to it.
        /// </summary>
        bool IsFirstInput = true;

        /// <summary>
        /// Opening the keypad re-arms IsFirstInput. For example, with "4" in the box, pressing 1
        /// then 2 gives "12", not "412".
        /// </summary>
        void OnClickNowPage(object sender, MouseButtonEventArgs e) {
            popCalculator.IsOpen = IsFirstInput = true;
            e.Handled = true;
        }

        /// <summary>
        /// Keypad digits edit only tbNowPage; the search box is edited through Append and
        /// BackSpace.
        /// </summary>
        public void OnClickNum(string num) {
            if (IsFirstInput) {
                IsFirstInput = false;
                tbNowPage.Text = num;
            } else {
                tbNowPage.AppendText(num);
            }
        }

        /// <summary>
        /// Part of KeyboardEventListener; it is empty because page numbers are whole numbers.
        /// </summary>
        public void OnClickDot() {}

        public void OnEnter() {
            OnClickConfirm();
        }

        public void Append(string input) {
            crlSearch.AppendText(input);
        }

        /// <summary>
        /// Removes the last character of the search box. At length 1 it calls Clear, and at length
        /// 0 it does nothing. Any change raises TextChanged, so a still non-empty result schedules
        /// a new search.
        /// </summary>
        public void BackSpace() {
            var nowText = crlSearch.Text;
            var length = nowText.Length;
            switch (length) {
                case 0:
                    break;
                case 1:
                    crlSearch.Clear();
                    break;
                default:
                    crlSearch.Text = nowText.Substring(0, length - 1);
                    break;
            }
        }

        /// <summary>
        /// Trims the page box by one character and leaves an empty box as it is. It does not
        /// reload; the number only takes effect on confirm.
        /// </summary>
        public void OnClickBackspace() {
            var nowText = tbNowPage.Text;
            var length = nowText.Length;
            if (length > 0) {
                tbNowPage.Text = nowText.Substring(0, length  - 1);
            }
        }

        public void OnClickFunctionButton() {}

        /// <summary>
        /// Checks the typed page against 1..TotalPage. Out of range, the box goes back to NowPage
        /// and the keypad stays open. For example, with TotalPage 5, typing "7" shows the current
        /// page again. In range, it sets NowPage, closes the keypad and loads that page.
        /// </summary>
        public void OnClickConfirm() {
            var pageString = tbNowPage.Text;
            var page = DecimalUtils.ParseInt(pageString);

            if (page < 1 || page > TotalPage) {
                tbNowPage.Text = NowPage.ToString();
            } else {
                NowPage = page;
                tbNowPage.Text = NowPage.ToString();
                popCalculator.IsOpen = false;
                LoadingData();
            }
        }

        /// <summary>
        /// Shows the loading bar by default; pass false to hide it.
        /// </summary>
        void IsStartLoding(bool loding = true) {
            pbLoading.Visibility = loding ? Visibility.Visible : Visibility.Collapsed;;
        }

        /// <summary>
        /// Builds the request map from NowPage and the shop id, then chooses the endpoint by the
        /// checked tab. When the search text is non-empty, it adds _search, a JSON list holding one
        /// triple of field, "like" and %text%. For example, "abc" on the in-stock tab gives
        /// [["name|bar_code","like","%abc%"]]. The search list is new on each call, so filters
        /// never pile up.
        /// </summary>
        void LoadingData()
        {
            IsStartLoding();

            var map = Map();
            map.Put("_page", NowPage.ToString());
            map.Put("shop_id", ShopConfigUtils.Get().GetShopId());

            var search = new List<List<string>>();
            var text = crlSearch.Text;
            if (tbInStockRecord.IsChecked == true) {
                if (StringExtensions.NotEmpty(text)) {
                    search.Add(new List<string> { "name|bar_code", "like", $"%{text}%" });
                    map.Put("_search", JsonUtils.ToJson(search));
                }
                HttpRequester.Post<GetPurchaseOrderListResult>(ApiClient.GET_PURCHASE_ORDER_LIST, map,
                    data =>
                    {
                        // Results that arrive after the control is closed are dropped before any
                        // control is touched. The error callbacks hide the bar first and check
                        // isClosed afterwards.
                        if (isClosed) return;
                        IsStartLoding(false);
                        if (data.IsSucceed())
                        {
                            // The server's page numbers replace the local ones, so the page box
                            // and later Up/Down steps match what was actually returned.
                            TotalPage = data.result.last_page;
                            tbTotailPage.Text = TotalPage.ToString();
                            NowPage = data.result.current_page;
                            tbNowPage.Text = NowPage.ToString();

                            lvPurchaseOrder.ItemsSource = data.result.data;
                            // Refresh redraws the items even when the same list object is assigned
                            // again.
                            lvPurchaseOrder.Items.Refresh();
                        }
                        else
                        {
                            Toast.WaringGlobal(data.getErrMsg());
                        }
                    },
                    err =>
                    {
                        IsStartLoding(false);
                        if (isClosed) return;
                        Toast.WaringGlobal(err);
                    }
                );
            } else if (tbStockAdjustRecord.IsChecked == true) {
                if (StringExtensions.NotEmpty(text)) {
                    // Stock edits and inventory orders are searched by number only. Purchase
                    // orders are searched by name or bar code.
                    search.Add(new List<string> { "no", "like", $"%{text}%" });
                    map.Put("_search", JsonUtils.ToJson(search));
                }

                HttpRequester.Post<GetStockEditListResult>(ApiClient.STOCK_EDIT_LIST, map,
                    data =>
                    {
                        if (isClosed) return;
                        IsStartLoding(false);
                        if (data.IsSucceed())
                        {
                            TotalPage = data.result.last_page;
                            tbTotailPage.Text = TotalPage.ToString();
                            NowPage = data.result.current_page;
                            tbNowPage.Text = NowPage.ToString();

                            lvStockEdit.ItemsSource = data.result.data;
                            lvStockEdit.Items.Refresh();
                        }
                        else
                        {
                            Toast.WaringGlobal(data.getErrMsg());
                        }
                    },
                    err =>
                    {
                        IsStartLoding(false);
                        if (isClosed) return;
                        Toast.WaringGlobal(err);
                    }
                );
            } else if (tbStockCheckRecord.IsChecked == true) {
                if (StringExtensions.NotEmpty(text)) {
                    search.Add(new List<string> { "no", "like", $"%{text}%" });
                    map.Put("_search", JsonUtils.ToJson(search));
                }
                HttpRequester.Post<GetInventoryOrderListResult>(ApiClient.GET_INVENTORY_ORDER_LIST, map,
                    data =>
                    {
                        if (isClosed) return;
                        IsStartLoding(false);
                        if (data.IsSucceed())
                        {
                            TotalPage = data.result.last_page;
                            tbTotailPage.Text = TotalPage.ToString();
                            NowPage = data.result.current_page;
                            tbNowPage.Text = NowPage.ToString();

                            lvInventoryOrder.ItemsSource = data.result.data;
                            lvInventoryOrder.Items.Refresh();
                        }
                        else
                        {
                            Toast.WaringGlobal(data.getErrMsg());
                        }
                    },
                    err =>
                    {
                        IsStartLoding(false);
                        if (isClosed) return;
                        Toast.WaringGlobal(err);
                    }
                );
            }
        }

        void OnClickForShowDetail(object sender, MouseButtonEventArgs e)
        {
            // 核心就是把事件上的OriginalSource向上查找，遇到ListBoxItem就进行处理，直到最顶层都没有找到就抛弃。
            if (ItemsControl.ContainerFromElement(lvPurchaseOrder, e.OriginalSource as DependencyObject) is ListBoxItem lbi &&
                lbi.DataContext is PurchaseOrder purchaseOrder)
            {
                // Builds the purchase-order detail address from the clicked row's no and opens it
                // in the dialog. The V2 and V3 handlers below do the same for stock edits and
                // inventory orders, each with its own list and item type.
                var url = $"https://iot.shop-admin.example/#/purchaseOrderDetail?&no={purchaseOrder.no}&H5Types=1";
                ShowMultifunctionDialog(url);
                e.Handled = true;
            }
        }

        void OnClickForShowDetailV2(object sender, MouseButtonEventArgs e)
        {
            // 核心就是把事件上的OriginalSource向上查找，遇到ListBoxItem就进行处理，直到最顶层都没有找到就抛弃。
            if (ItemsControl.ContainerFromElement(lvStockEdit, e.OriginalSource as DependencyObject) is ListBoxItem lbi &&
                lbi.DataContext is StockEdit stockEdit)
            {
                var url = $"https://iot.shop-admin.example/#/stockChangeOrderDetail?&no={stockEdit.no}&H5Types=1";
                ShowMultifunctionDialog(url);
                e.Handled = true;
            }
        }

        void OnClickForShowDetailV3(object sender, MouseButtonEventArgs e)
        {
            // 核心就是把事件上的OriginalSource向上查找，遇到ListBoxItem就进行处理，直到最顶层都没有找到就抛弃。
            if (ItemsControl.ContainerFromElement(lvInventoryOrder, e.OriginalSource as DependencyObject) is ListBoxItem lbi &&
                lbi.DataContext is InventoryOrder inventoryOrder)
            {
                var url = $"https://iot.shop-admin.example/#/inventoryOrderDetail?&no={inventoryOrder.no}&H5Types=1";
                ShowMultifunctionDialog(url);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns when the address is empty. Otherwise it creates a MultifunctionDialog inside a
        /// PostDelay callback with the value 100 and opens it with ShowDialog.
        /// </summary>
        void ShowMultifunctionDialog(String url) {
            if (url.IsEmpty()) return;
            PostDelay(() => {
                var dialog = new MultifunctionDialog(url);
                dialog.ShowDialog();
            }, 100);
        }
    }
}
