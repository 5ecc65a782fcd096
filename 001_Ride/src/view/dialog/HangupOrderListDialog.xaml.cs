/*
 * Lets the user resume, delete or clear parked orders held by HangupOrderManager. The list shown
 * is a copy of the manager's map values, taken when the dialog initializes. Deleting updates both
 * the manager and that copy. Resuming fetches the order by id, closes the dialog and passes the
 * fetched order to ActionFetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.order.model.hanguporder;
using Ride.util;

namespace Ride.view.dialog
{
    /// <summary>
    /// HangupOrderListDialog.xaml 的交互逻辑
    /// </summary>
    public partial class HangupOrderDialog : BaseDialog
    {
        /// <summary>
        /// Receives the order returned by the manager's fetch, after the dialog has closed.
        /// </summary>
        public Action<HangupOrder> ActionFetch { get; set; }
        List<HangupOrder> mListHangupOrder;


        public HangupOrderDialog(Window owner)
            : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            this.mListHangupOrder = new List<HangupOrder>(HangupOrderManager.Get().getMap().Values);
            Map<Key, Action> map = new Map<Key, Action>();
            // Esc closes the dialog, Delete clears all orders, Backspace deletes the selected
            // order and Enter resumes it.
            map.Put(Key.Escape, new Action(this.Close), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Delete, new Action(OnClickClear), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Back, new Action(OnClickDelete), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, new Action(OnClickItem), KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            btnClear.Click += (object o, RoutedEventArgs e) =>
            {
                OnClickClear();
            };

            btnDelete.Click += (object o, RoutedEventArgs e) =>
            {
                OnClickDelete();
            };

            btnSelect.Click += (object o, RoutedEventArgs e) =>
            {
                OnClickItem();
            };
            lvHangupOrder.ItemsSource = mListHangupOrder;
            lvHangupOrder.PreviewMouseLeftButtonDown += (object o, MouseButtonEventArgs e) =>
            {
                var item = ItemsControl.ContainerFromElement(lvHangupOrder, e.OriginalSource as DependencyObject) as ListBoxItem;
                // Only a click on a row that is already selected resumes it; the first click just
                // selects the row.
                if (item != null && item.IsSelected && item.DataContext is HangupOrder)
                {
                    OnClickItem();
                    e.Handled = true;
                }
            };
            Ride.Resources.ViewUtils.Focus(lvHangupOrder, 0);
        }

        void OnClickDelete()
        {
            object item = lvHangupOrder.SelectedItem;
            HangupOrder order = item as HangupOrder;
            if (order != null)
            {
                // On confirm, the deletion is reported and the order is removed from the manager
                // and the local list. The list then refreshes with the first row selected, or the
                // dialog closes when no orders remain.
                AlertDialog("是否删除该笔挂单? 金额" + DecimalUtils.Format(order.price), () =>
                {
                    Reporter.Get().delHangupOrder(order);
                    HangupOrderManager.Get().remove(order.hang_up_id);
                    mListHangupOrder.Remove(order);
                    if (mListHangupOrder.Count > 0)
                    {
                        lvHangupOrder.Focus();
                        lvHangupOrder.Items.Refresh();
                        lvHangupOrder.SelectedIndex = 0;
                    }
                    else
                    {
                        this.Close();
                    }
                });
            }
        }

        void OnClickItem()
        {
            object item = lvHangupOrder.SelectedItem;
            if (item != null && item is HangupOrder info)
            {
                // The order returned by fetch is what gets passed on, not the list item.
                HangupOrder value = HangupOrderManager.Get().fetch(info.hang_up_id);
                this.Close();
                ActionFetch?.Invoke(value);
            }
        }

        void OnClickClear()
        {
            // Only the manager is cleared; the dialog closes so the stale local copy is never
            // shown again.
            AlertDialog(string.Format("是否清空所有的{0}笔挂起订单? ", this.mListHangupOrder.Count), () =>
            {
                HangupOrderManager.Get().clear();
                this.Close();
            });
        }
    }
}
