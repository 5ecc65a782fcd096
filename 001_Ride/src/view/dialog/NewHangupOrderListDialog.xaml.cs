/*
 * Shows the orders that are currently hung up (parked) in a modal dialog, with the selected
 * order's product lines and total, and lets the user restore, delete or clear them. InitData
 * copies the values of HangupOrderManager's map into mListHangupOrder and registers hotkeys.
 * InitView binds that list to orderList, wires the buttons, mouse and arrow keys, selects the
 * first row and fills the detail grid. Selection moves through Up, Down or the mouse handler, and
 * each ends in RefreshUI. Delete and clear need one of three confirmations chosen from the shop
 * config, and restoring fetches the order from the manager, closes the dialog and hands the order
 * to ActionFetch.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.osd;
using Ride.module.hotkey;
using Ride.module.order.model.hanguporder;
using Ride.module.shop;
using Ride.Resources;
using Ride.util;
using Ride.view.dialog.InputDialog;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.dialog
{
    /// <summary>
    /// Interaction logic for NewHangupOrderListDialog.xaml
    /// </summary>
    public partial class NewHangupOrderListDialog : BaseDialog
    {

        /// <summary>
        /// Holds a snapshot of the manager's orders and is the ItemsSource of orderList; because it
        /// is a plain List, every removal here must be followed by orderList.Items.Refresh() before
        /// the list box shows the change.
        /// </summary>
        private List<HangupOrder> mListHangupOrder;
        /// <summary>
        /// Receives the order fetched from HangupOrderManager after the dialog has closed; if it is
        /// left null, restoring only closes the dialog.
        /// </summary>
        public Action<HangupOrder> ActionFetch { get; set; }

        public NewHangupOrderListDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // The values are copied into a new list, so removing an entry from this list does not
            // touch the manager's map; the manager is updated separately by hang_up_id.
            mListHangupOrder = new List<HangupOrder>(HangupOrderManager.Get().getMap().Values);

            // Escape closes, Backspace deletes the selected order, Enter restores it and F11
            // clears all orders.
            var keyActionMap = new Map<Key, Action>();
            keyActionMap.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.Back, OnClickDelete, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.Return, OnClickItem, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.F11, OnClickClear, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, keyActionMap);
        }


        public override void InitView()
        {
            btnDelete.Click += (o, e) => { OnClickDelete(); };
            btnEnter.Click += (o, e) => { OnClickItem(); };
            btnClear.Click += (o, e) => { OnClickClear(); };
            // Clicking the back control closes the dialog and marks the event handled.
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            
            orderList.ItemsSource = mListHangupOrder;
            // Registered with handledEventsToo set to true, so this handler still runs when the
            // ListBox has already marked the mouse-down as handled during its own selection
            // handling.
            orderList.AddHandler(ListBox.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OrderList_OnMouseLeftButtonDown), true);
            orderList.MouseDoubleClick += (o, e) =>
            {
                var obj = ItemsControl.ContainerFromElement(orderList, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (obj == null) return;
                if (!obj.IsSelected) return;
                if (!(obj.DataContext is HangupOrder)) return;
                

                OnClickItem();
                e.Handled = true;
            };
            

            orderList.PreviewKeyDown += (sender, e) =>
            {
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    Up();
                    e.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    Down();
                    e.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Left))
                {
                    e.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Right))
                {
                    e.Handled = true;
                }
            };
            orderGrid.PreviewKeyDown += (sender, e) =>
            {
                if (!Keyboard.IsKeyDown(Key.Left)) return;

                ViewUtils.Focus(orderList, 0);
                e.Handled = true;
            };
            // Selects the first order so that RefreshUI has an order to show; when no row is
            // selected, RefreshUI finds no item and leaves the grid empty.
            orderList.Focus();
            orderList.SelectedIndex = 0;
            
            RefreshUI();
        }

        /// <summary>
        /// Moves the selection up one row, stopping at the first. For example, index 2 becomes 1,
        /// while index 0, or -1 when nothing is selected, leaves the selection unchanged.
        /// </summary>
        private void Up()
        {
            orderList.Focus();
            var index = orderList.SelectedIndex;
            if (index <= 0) return;
            index--;
            orderList.SelectedIndex = index;
                
            OnAutoScrollToCurrentItem(orderList, index);
                
            RefreshUI();
        }
        /// <summary>
        /// Refocuses the list and moves the selection down one row, then scrolls to it and
        /// refreshes the details; for example, with 3 items index 0 becomes 1.
        /// </summary>
        private void Down()
        {
            orderList.Focus();
            var index = orderList.SelectedIndex;
            var count = orderList.Items.Count;
            if (index == count) return;
            if (index < count) index++;
            orderList.SelectedIndex = index;
            
            OnAutoScrollToCurrentItem(orderList, index);
            RefreshUI();
        }
        /// <summary>
        /// Scrolls only when index lies in 0..Count-1; for example, with 3 items an index of 3 or
        /// -1 is ignored.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox != null
                && listBox.Items != null
                && listBox.Items.Count > index
                && !(index < 0))
                listBox.ScrollIntoView(listBox.Items[index]);
        }
        /// <summary>
        /// Shows the selected order's pro_list in orderGrid and its price in the total label as "￥"
        /// + price + "元"; with nothing selected, whatever was shown before stays.
        /// </summary>
        private void RefreshUI()
        {
            var obj = orderList.SelectedItem;
            var item = obj as HangupOrder;
            if (item == null) return;
            orderGrid.ItemsSource = item.pro_list;
            tatol.Text = "￥" + item.price + "元";
        }

        private void OnClickDelete()
        {
            var obj = orderList.SelectedItem;
            var item = obj as HangupOrder;
            if (item == null) return;
            
            // password is true when a cart-edit password is configured, meaning the config value
            // is non-empty.
            var password = !ShopConfigUtils.Get().EditShoppingCartPsw().Equals("");
            // There are three confirmation paths. Hand input with a password uses
            // ClearOrDeleteDialog, hand input without a password asks a yes/no question that shows
            // the amount, and otherwise a card-swipe password dialog must report success.
            var isHandInputPsw = ShopConfigUtils.Get().GetIsHandInputPsw();
            if (isHandInputPsw)
            {
                if (password)
                {
                    new ClearOrDeleteDialog(() =>
                    {
                        // Deletion runs in this order: report to Reporter, remove from the manager
                        // by hang_up_id, drop the order from the bound list, then update the OSD.
                        // The other two paths repeat the same steps.
                        Reporter.Get().delHangupOrder(item);
                        HangupOrderManager.Get().remove(item.hang_up_id);
                        mListHangupOrder.Remove(item);
                        OsdContentMarker.Get().delHangupOrder();
                        // If orders remain, the list is refreshed and the first row reselected;
                        // deleting the last order closes the dialog.
                        if (mListHangupOrder.Count > 0)
                        {
                            orderList.Focus();
                            orderList.Items.Refresh();
                            orderList.SelectedIndex = 0;
                            RefreshUI();
                        }
                        else
                        {
                            Close();
                        }
                    }, this).ShowDialog();
                }
                else
                {
                    this.AlertDialog("是否删除该笔挂单? " + "金额" + item.price.Format(), () =>
                    {
                        Reporter.Get().delHangupOrder(item);
                        HangupOrderManager.Get().remove(item.hang_up_id);
                        mListHangupOrder.Remove(item);
                        OsdContentMarker.Get().delHangupOrder();
                        if (mListHangupOrder.Count > 0)
                        {
                            orderList.Focus();
                            orderList.Items.Refresh();
                            orderList.SelectedIndex = 0;
                            RefreshUI();
                        }
                        else
                        {
                            Close();
                        }
                    });
                }
            }
            else
            {
                var brushCardInputPswDialog = new BrushCardInputPswDialog(this, "");
                brushCardInputPswDialog.SetListing(isRight =>
                {
                    // Nothing is deleted when the password check reports false.
                    if (!isRight) return;
                    Reporter.Get().delHangupOrder(item);
                    HangupOrderManager.Get().remove(item.hang_up_id);
                    mListHangupOrder.Remove(item);
                    OsdContentMarker.Get().delHangupOrder();
                    if (mListHangupOrder.Count > 0)
                    {
                        orderList.Focus();
                        orderList.Items.Refresh();
                        orderList.SelectedIndex = 0;
                        RefreshUI();
                    }
                    else
                    {
                        Close();
                    }
                });
                brushCardInputPswDialog.ShowDialog();
            }
        }
        /// <summary>
        /// Uses the same three confirmation paths as OnClickDelete, but empties the whole manager
        /// and then closes; mListHangupOrder is not cleared because the dialog is closing.
        /// </summary>
        private void OnClickClear()
        {
            var password = !ShopConfigUtils.Get().EditShoppingCartPsw().Equals("");
            var isHandInputPsw = ShopConfigUtils.Get().GetIsHandInputPsw();
            if (isHandInputPsw)
            {
                if (password)
                {
                    new ClearOrDeleteDialog(() =>
                    {
                        HangupOrderManager.Get().clear();
                        Close();
                    }, this).ShowDialog();
                }
                else
                {
                    // The question includes how many orders are about to be cleared, taken from
                    // the bound list's count.
                    this.AlertDialog($"是否清空所有的{mListHangupOrder.Count}笔挂起订单? ", () =>
                    {
                        HangupOrderManager.Get().clear();
                        Close();
                    });
                }
            }
            else
            {
                var brushCardInputPswDialog = new BrushCardInputPswDialog(this, "");
                brushCardInputPswDialog.SetListing(isRight =>
                {
                    if (!isRight) return;
                    HangupOrderManager.Get().clear();
                    Close();
                });
                brushCardInputPswDialog.ShowDialog();
            }
        }
        private void OnClickItem()
        {
            var obj = orderList.SelectedItem;
            var item = obj as HangupOrder;
            if (item == null) return;
            // Fetches the order from the manager by hang_up_id rather than passing the list item,
            // then closes before invoking ActionFetch so the caller acts with the dialog already
            // closed.
            var order = HangupOrderManager.Get().fetch(item.hang_up_id);
            Close();

            ActionFetch?.Invoke(order);
        }
        private void OrderList_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Refreshes the detail grid only when the click lands on an already selected row that
            // holds a HangupOrder, and then marks the click handled.
            var obj = ItemsControl.ContainerFromElement(orderList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (obj == null) return;
            if (!obj.IsSelected) return;
            if (!(obj.DataContext is HangupOrder)) return;


                
            RefreshUI();
            e.Handled = true;
        }
    }
}
