/*
 * Shows the shop's payment records for one day and lets the cashier filter them by amount. The day
 * is today at first, then whatever date the DatePicker selects. PagingQueryOrder posts the date
 * and shop id and replaces WaterbillsList with the reply, while the search box filters that list
 * locally without a new request. Up and Down hotkeys, plus key handlers on the search box and date
 * picker, move focus along a chain from the search box to the date picker to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;

namespace Ride.view.window
{
    /// <summary>
    /// ShowWaterBillsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ShowWaterBillsDialog : BaseDialog
    {
       
        /// <summary>
        /// Date string from DateUtils.SimpleFormat; set to today in InitData and changed afterwards
        /// only by the date picker.
        /// </summary>
        public string mDate ;
        public List<Waterbills> WaterbillsList;
       
        public ShowWaterBillsDialog(Window owner) : base(owner)
        {

            InitializeComponent();
        }

        protected override void InitData()
        {
            WaterbillsList = new List<Waterbills>();
            mDate = DateUtils.SimpleFormat(DateTime.Now);
            PagingQueryOrder(mDate);
            var map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            DatePicker.SelectedDateChanged += (object sender, SelectionChangedEventArgs args) =>
            {
                // Only a DateTime in AddedItems triggers a query; clearing the picker does
                // nothing.
                if (args.AddedItems.Count > 0 && args.AddedItems[0] is DateTime date)
                {
                    mDate = DateUtils.SimpleFormat(date);
                    PagingQueryOrder(mDate);
                }
            };
            crlSearch.TextChanged += (sender, args) => { SelectedWaterBills(GetInputText()); };
            DatePicker.PreviewKeyDown += (sender, e) =>
            {
                // Up moves focus to the search box; Down moves it into the list only when the list
                // has rows.
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Up)) crlSearch.Focus();

                if (!System.Windows.Input.Keyboard.IsKeyDown(Key.Down)) return;
                if (lvOrder.Items.Count == 0)
                {
                    return;
                }

                lvOrder.Focus();
                lvOrder.Items.Refresh();
            };
            crlSearch.PreviewKeyDown += (sender, e) =>
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Down)) DatePicker.Focus();
            };
        }


        /// <summary>
        /// Empty text shows the whole list; otherwise only rows whose income_price contains the
        /// text, so "12" matches both 12.00 and 112.50.
        /// </summary>
        private void SelectedWaterBills(string input)
        {
            if (input.IsEmpty())
            {
                lvOrder.ItemsSource = WaterbillsList;
                lvOrder.Items.Refresh();
            }
            else
            {
                var selectedWaterbillsList = WaterbillsList.Where(waterBills => waterBills.income_price.Contains(input))
                    .ToList();
                lvOrder.ItemsSource = selectedWaterbillsList;
                lvOrder.Items.Refresh();
            }
        }
        /// <summary>
        /// 获取搜索栏内的文本
        /// </summary>
        /// <returns></returns>
        private string GetInputText()
        {
            return crlSearch.Text;
        }

        private void Up()
        {
            // Focus reports whether the list took focus; on the first row Up leaves the list for
            // the date picker, otherwise it moves the selection one row up.
            if (lvOrder.Focus() && lvOrder.SelectedIndex == 0) DatePicker.Focus();

            if (lvOrder.SelectedIndex > 0) lvOrder.SelectedIndex--;
        }

        private void Down()
        {
            if (!lvOrder.HasItems) return;
            // Stops at the last row instead of wrapping.
            if (lvOrder.SelectedIndex < lvOrder.Items.Count - 1) lvOrder.SelectedIndex++;
        }


        /// <summary>
        /// 按日期查询支付流水
        /// </summary>
        private void PagingQueryOrder(string date)
        {
            String shopId = ShopConfigUtils.Get().GetShopId();
            var map = new ParamsMap();
            map.Put("date", date);
            map.Put("shopId", shopId);
            HttpRequester.Post<WaterBillsListResult>(ApiClient.MOBILE_PAYLIST_PAGING, map,
                (WaterBillsListResult data) =>
                {
                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        // The reply's list replaces WaterbillsList and becomes the ItemsSource, so
                        // any search filter is dropped until the search text changes again.
                        WaterbillsList.Clear();
                        WaterbillsList = data.result;
                        lvOrder.ItemsSource = WaterbillsList;
                        lvOrder.Items.Refresh();
                    }
                    else
                    {
                        ToastWaring(data.getErrMsg());
                    }
                },
                (err) => { if (isClosed) return; ToastWaring(err); });
        }
    }
}
