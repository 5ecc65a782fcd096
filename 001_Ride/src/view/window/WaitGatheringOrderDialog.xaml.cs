/*
 * Shows a shop's orders that are waiting for payment confirmation on one date, and lets the user
 * ask the server to check a chosen order. The date string in mDate is set when the dialog loads
 * and again whenever the date picker changes. Each reload posts that date with the shop id,
 * replaces the list and selects the first row. Keys and clicks go through HotKeyManager to the
 * navigation, refresh and query methods, and a successful query schedules a reload of the same
 * date.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.util;
using Ride.view.dialog;
using HandyControl.Controls;
using Window = System.Windows.Window;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.Result;

namespace Ride.view.window
{
    public partial class WaitGatheringOrderDialog : BaseDialog
    {
        /// <summary>
        /// Formatted date string sent as the "date" parameter; every reload path reads it at call
        /// time.
        /// </summary>
        private string mDate;
    
        public WaitGatheringOrderDialog(Window owner) : base(owner)
        {
            InitializeComponent();
        }
    
        protected override void InitData()
        {
            // Defaults to today's date so the list loads without any user input.
            mDate = DateUtils.SimpleFormat(DateTime.Now);
            GetWaitGatheringOrder(mDate);

            var map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            // The lambda reads mDate when F is pressed, so it refreshes whichever date the picker
            // last set.
            map.Put(Key.F, () => GetWaitGatheringOrder(mDate), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }
    
        public override void InitView()
        {
            this.CrlBack.OnClickDown((_, args) =>
            {
                Close();
                args.Handled = true;
            });

            this.DatePicker.SelectedDateChanged += ((_, args) =>
            {
                // Returns early for events that carry no new DateTime, for example when the
                // selection is cleared.
                if (args.AddedItems.Count <= 0) return;
                dynamic item = args.AddedItems[0];
                if (!(item is DateTime)) return;
                DateTime dateTime = item;
                mDate = DateUtils.SimpleFormat(dateTime);
                GetWaitGatheringOrder(this.mDate);
            });

            this.btRefresh.Click += (_, args) =>
            {
                GetWaitGatheringOrder(this.mDate);
                args.Handled = true;
            };

            // Key presses inside the list go through the same hotkey map that InitData registered.
            this.LvOrder.PreviewKeyDown += EditTextOnPreviewKeyDown;
        }
        
        private void EditTextOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e, enableHotKeyFuse);
        }
   
        private void Up()
        {
            LvOrder.Focus();
            var current = LvOrder.SelectedIndex;
            // When the first row is selected (0) or nothing is selected (-1), there is no row
            // above to move to.
            if (current <= 0) return;
            current -= 1;
            LvOrder.SelectedIndex = current;
            OnAutoScrollToCurrentItem(LvOrder, current);
        }
    
        private void Down()
        {
            if (!LvOrder.HasItems) return;
            LvOrder.Focus();
            // With no selection (-1), the index moves to 0 and the first row becomes selected.
            var current = LvOrder.SelectedIndex;
            var count = LvOrder.Items.Count;
            if (current == count) return;
            if (current < count)
                current += 1;
            LvOrder.SelectedIndex = current;
            OnAutoScrollToCurrentItem(LvOrder, current);
        }
    
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Indexes outside 0..Count-1 are ignored, so callers need not check the range
            // themselves.
            if (listBox?.Items == null || listBox.Items.Count <= index || index < 0) return;
            listBox.ScrollIntoView(listBox.Items[index]);
        }

        private void GetWaitGatheringOrder(String date)
        {
            // Clears the old rows at once so the previous date's orders are not shown while the
            // request is pending.
            this.LvOrder.ItemsSource = null;
            string shopId = ShopConfigUtils.Get().GetShopId();
            ParamsMap paramsMap = new ParamsMap();
            paramsMap.Put("date", date);
            paramsMap.Put("shopId", shopId);
            HttpRequester.Post<GetWaitGatheringOrderResult>(ApiClient.GET_CONFIRM_ORDER_LIST, paramsMap, (data =>
            {
                // The reply may arrive after the dialog has closed, and in that case its controls
                // are left alone.
                if (isClosed) return;
                if (data.IsSucceed())
                {
                     this.LvOrder.ItemsSource = data.data;
                     if (this.LvOrder.HasItems) this.LvOrder.SelectedIndex = 0;
                }
                else
                {
                    ToastWaring(data.getErrMsg());
                }
            }), err =>
            {
                if (isClosed) return;
                ToastWaring(err);
            });
        }

        private void OnEnter()
        {
            object selectedItem = LvOrder.SelectedItem;
            if (!(selectedItem is WaitGatheringOrder order)) return;
            QueryOrderList(order);
        }
        
        private void OnClickQueryStatus(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its row, so a click anywhere inside a row
            // selects and queries that row.
            ListBoxItem listBoxItem = LvOrder.ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem;
            if (null == listBoxItem) return;
            listBoxItem.IsSelected = true;
            if (listBoxItem.DataContext is WaitGatheringOrder order)
            {
                QueryOrderList(order);
            }
            // Stops the click from routing any further once it has been handled.
            e.Handled = true;
        }
        
        private void QueryOrderList(WaitGatheringOrder order)
        {
            // An order whose status is already the confirmed value is not sent to the server.
            if (order.status.NotEmpty() && order.status.Equals("已确认"))
            {
                ToastWaring("已经确认收款的单子不需要查询");
                return;
            }
            // Orders whose wait_time, after Trim(2), is below 20 are turned away with a
            // retry-later message.
            if (order.wait_time.Trim(2) < 20)
            {
                ToastWaring("刚确认的订单请稍后重试查询");
                return;
            }
            
            if (order.confirm_id.IsEmpty())
            {
                ToastWaring("订单id丢失,请联系技术人员");
                return;
            }
            ParamsMap paramsMap = new ParamsMap();
            paramsMap.Put("confirm_id", order.confirm_id);
            HttpRequester.Post<BaseResult>(ApiClient.CONFIRM_ORDER, paramsMap, (data =>
            {
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    ToastSuccess(data.getErrMsg() ?? "");
                    // Reloads the same date after a delay of 500, marshalled back to the UI
                    // thread, so the list shows the updated status.
                    PostDelay(()=>
                    {
                        RunOnUiThread(() =>
                        {
                            GetWaitGatheringOrder(mDate);
                        });
                    },500);
                }
                else
                {
                    ToastWaring(data.getErrMsg());
                }
            }), err =>
            {
                if (isClosed) return;
                ToastWaring(err);
            });
        }
        
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Makes this window's panel the Growl target while the window is active; OnDeactivated
            // releases it.
            Growl.SetGrowlParent(GrowlPanel,true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel,false);
        }
    }
}
