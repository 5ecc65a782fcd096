/*
 * Lists a member's recharge records and lets the cashier open a refund prompt for one of them.
 * After initialisation, one POST with the card number fetches the first page of records, and they
 * fill the list. Typed characters are sent to the search box, and the Backspace hotkey trims it.
 * Each change to the search text filters the fetched records by their number and selects the first
 * match. Up/Down move the selection and scroll to it, and Enter or a left-click opens
 * RefundReminderDialog for the selected record with the card number and this dialog as owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RestSharp;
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
    /// Interaction logic for RechargeHistoryDialog.xaml
    /// </summary>
    public partial class RechargeHistoryDialog : BaseDialog
    {
        /// <summary>
        /// Card number from the constructor; it is sent as vip_no and passed on to the refund
        /// prompt.
        /// </summary>
        private string mCardNo;
        /// <summary>
        /// Every record from the last successful response; this is the source that filtering
        /// searches.
        /// </summary>
        private List<RechargeResult> mRechargeResultList;
        /// <summary>
        /// Filtered subset, rebuilt as a new list for each non-empty keyword.
        /// </summary>
        private List<RechargeResult> mNowRechargeResultList;

        public RechargeHistoryDialog(string vipNo, Window owner) : base(owner)
        {
            mCardNo = vipNo;

            InitializeComponent();
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            // Both keys are checked with Keyboard.IsKeyDown rather than args.Key, and each branch
            // marks the event handled so the ListBox's own arrow navigation does not also run.
            lvRechargeHistory.PreviewKeyDown += (sender, args) =>
            {
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    Down();
                    args.Handled = true;
                }

                if (Keyboard.IsKeyDown(Key.Up))
                {
                    Up();
                    args.Handled = true;
                }
            };

            // Runs on every text change, including those made by DeleteInput and
            // OnPreviewTextInput, so each keystroke re-filters.
            crlSearch.TextChanged += (sender, args) =>
            {
                var input = crlSearch.Text;
                SelectedOrderByNo(input);
                args.Handled = true;
            };

            lvRechargeHistory.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                // ContainerFromElement climbs from the clicked element to its ListBoxItem; clicks
                // on empty space or the scrollbar find no item and do nothing.
                if (!(ItemsControl.ContainerFromElement(lvRechargeHistory, e.OriginalSource as DependencyObject) is ListBoxItem lbi))
                {
                    return;
                }

                // Selecting the clicked row keeps the keyboard selection in step with the row
                // whose refund prompt opens.
                lbi.IsSelected = true;
                if (lbi.DataContext is RechargeResult result)
                {
                    new RefundReminderDialog(result, mCardNo, this).ShowDialog();
                }
                e.Handled = true;
            };
        }

        private void SelectedOrderByNo(string keyword)
        {
            if (keyword.IsEmpty())
            {
                // An empty keyword restores the full list instead of filtering.
                lvRechargeHistory.ItemsSource = mRechargeResultList;
            }
            else
            {
                mNowRechargeResultList = new List<RechargeResult>();
                // Case-sensitive substring match on the record number, e.g. keyword "12" keeps
                // "R0123" but drops "R0213".
                mNowRechargeResultList.AddRange(mRechargeResultList.Where(result => result.no.Contains(keyword)).ToList());
       
                lvRechargeHistory.ItemsSource = mNowRechargeResultList;
            }

            // Refresh makes the view re-read the list even when ItemsSource is set to the same
            // List instance.
            lvRechargeHistory.Items.Refresh();
            // Focus moves to the list so Up/Down and Enter act on the filtered rows right away.
            lvRechargeHistory.Focus();
            if (lvRechargeHistory.HasItems) lvRechargeHistory.SelectedIndex = 0;
        }

        protected override void InitData()
        {
            // Starts empty so that text typed before the response arrives filters an empty list.
            mRechargeResultList = new List<RechargeResult>();

            // Escape closes, Enter opens the refund prompt, Backspace trims the search text;
            // REPLACE overrides an existing binding for the same key.
            Map<Key, Action> data = new Map<Key, Action>();
            data.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            data.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            data.Put(Key.Back, DeleteInput, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, data);
        }

        protected override void AfterInit()
        {
            base.AfterInit();

            string cardNo = mCardNo;
            // Without a card number no request is sent and the list stays empty.
            if (cardNo.IsEmpty())
            {
                ToastError("会员卡号不能为空");
                return;
            }

            // Only page 1 with 100 records is requested, so later records can't be listed or
            // searched.
            ParamsMap map = new ParamsMap().Put("vip_no", mCardNo);
            map.Put("page", 1);
            map.Put("page_size", 100);
            HttpRequester.Post<VipRechargeRecordResult>(ApiClient.RECHARGE_ORDER_LIST, map, data =>
            {
                // Responses that arrive after the dialog has closed are dropped so closed controls
                // aren't updated.
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    // Replaces the source list; text already in the search box is not applied
                    // until it changes again.
                    mRechargeResultList = data.List;
                    lvRechargeHistory.ItemsSource = data.List;
                    lvRechargeHistory.Items.Refresh();
                    lvRechargeHistory.Focus();
                    if (lvRechargeHistory.HasItems) lvRechargeHistory.SelectedIndex = 0;
                }
                else
                {
                    ToastWaring(data.getErrMsg());
                }
            }, err =>
            {
                if (isClosed) return;
                ToastWaring(err);
            });
        }

        private void Up()
        {
            lvRechargeHistory.Focus();
            // At index 0, or with no selection (-1), nothing moves.
            var he = lvRechargeHistory.SelectedIndex;
            if (he > 0)
            {
                he--;
                lvRechargeHistory.SelectedIndex = he;
                OnAutoScrollToCurrentItem(lvRechargeHistory, he);
            }
        }

        private void Down()
        {
            lvRechargeHistory.Focus();
            var he = lvRechargeHistory.SelectedIndex;
            // Last valid index; with 3 rows it is 2, so selection 2 stays put and -1 goes to 0.
            // With no rows it is -1, which equals the unselected index, so the method returns.
            var count = lvRechargeHistory.Items.Count - 1;
            if (he == count) return;
            if (he < count) he++;
            lvRechargeHistory.SelectedIndex = he;
            OnAutoScrollToCurrentItem(lvRechargeHistory, he);
        }

        static public void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Out-of-range indexes, such as -1, are ignored rather than scrolled to.
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        private void OnEnter()
        {
            OnClickButtonDown();
        }

        private void DeleteInput()
        {
            string curContent = crlSearch.Text;
            int length = curContent.Length;
            // Length 0 does nothing; otherwise one trailing character is removed, and the
            // resulting TextChanged re-filters the list.
            switch (length)
            {
                case 0:
                    break;
                case 1:
                    crlSearch.Clear();
                    break;
                default:
                    {
                        crlSearch.Text = curContent.Substring(0, length - 1);
                        break;
                    }
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Text typed anywhere in the window goes to the search box, so searching works while
            // focus is on the list.
            crlSearch.AppendText(e.Text);
        }

        /// <summary>
        /// 查看退款
        /// </summary>
        private void OnClickButtonDown()
        {
            // With no selected row Enter does nothing.
            var data = lvRechargeHistory.SelectedItem;
            if (data is RechargeResult result)
            {
                new RefundReminderDialog(result, mCardNo, this).ShowDialog();
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // While active, Growl toasts appear in this dialog's GrowlPanel; deactivation hands
            // them back.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
