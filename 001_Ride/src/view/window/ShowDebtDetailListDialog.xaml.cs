/*
 * Lists a member's credit orders for the card number given to the constructor and settles them one
 * at a time or all selected at once. AfterInit fetches up to 1000 records in one page. The
 * select-all checkbox, the select-all button and each row's checkbox change IsSelected, and
 * UIRefresh then recomputes the selected count and total from mDebtDetail. Settling goes through
 * SelectPayMethodDialog, an optional pay code prompt and a CLEAR_DEBT request. A successful
 * request runs AfterInit again so the list reloads from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;

namespace Ride.view.window
{
    /// <summary>
    /// 赊账订单销账
    /// </summary>
    public partial class ShowDebtDetailListDialog : BaseDialog
    {
        private readonly string mCardNo;
        /// <summary>
        /// Replaced by the server's list on each successful load; the select-all handlers and
        /// UIRefresh read whichever list is current when they run.
        /// </summary>
        private List<DebtDetail> mDebtDetail;
       

        public ShowDebtDetailListDialog(Window windows, string cardno) : base(windows)
        {
            mCardNo = cardno;
            InitializeComponent();
        }
        protected override void InitData()
        {
            mDebtDetail = new List<DebtDetail>();
        }
        public override void InitView()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            // Checking or unchecking cbCheckAll sets every row's IsSelected; the ItemsSource is
            // reassigned and refreshed so the row checkboxes redraw before the totals are
            // recomputed.
            cbCheckAll.Checked += (sender, args) =>
            {
                foreach (DebtDetail detail in mDebtDetail)
                {
                    detail.IsSelected = true;
                }
                lvDebtDetail.ItemsSource = mDebtDetail;
                lvDebtDetail.Items.Refresh();
                UIRefresh();
                args.Handled = true;
            };
            // Selects every row without changing cbCheckAll.
            btAllSelected.Click += (sender, args) =>
            {
                foreach (DebtDetail detail in mDebtDetail)
                {
                    detail.IsSelected = true;
                }
                lvDebtDetail.ItemsSource = mDebtDetail;
                lvDebtDetail.Items.Refresh();
                UIRefresh();
                args.Handled = true;
            };
            btWriteOffAll.Click += (sender, args) =>
            {
                WriteOffAll();
                args.Handled = true;
            };
            cbCheckAll.Unchecked += (sender, args) =>
            {
                foreach (DebtDetail detail in mDebtDetail)
                {
                    detail.IsSelected = false;
                }
                lvDebtDetail.ItemsSource = mDebtDetail;
                lvDebtDetail.Items.Refresh();
                UIRefresh();
                args.Handled = true;
            };
        }
        protected override void AfterInit()
        {
            // Requests page 1 with a page size of 1000 for this card number.
            var map = Map("vip_no", mCardNo);
            map.Put("page", "1");
            map.Put("page_size", "1000");
            HttpRequester.Post<GetDebtDetailListResult>(ApiClient.DEBT_DETIAL_LIST, map, (data) =>
            {
                // The reply can arrive after the dialog has closed; the isClosed check keeps it
                // from touching the controls then.
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    mDebtDetail = data.list;
                    lvDebtDetail.ItemsSource = mDebtDetail;
                    UIRefresh();
                }
                else
                {
                    ToastWaring(data.errmsg, 2);
                }

            }, (err) =>
            {
                if (isClosed) return;
                ToastWaring(err, 2);
            });
        }
        /// <summary>
        /// Counts selected rows and sums their price, each taken with two decimals; selected prices
        /// 12.5 and 7.25 show count 2 and 19.75 as produced by Format, and with nothing selected
        /// the fixed texts "0" and "0.00" are shown.
        /// </summary>
        private void UIRefresh()
        {
            List<DebtDetail> select = mDebtDetail.Where(detail => detail.IsSelected).ToList();
            if (select != null && select.Count > 0)
            {
                tbCount.Text = select.Count.ToString();
                tbTotialPrice.Text = select.Sum(detail => detail.price.Trim(2)).Format();
            }
            else
            {
                tbCount.Text = "0";
                tbTotialPrice.Text =  "0.00";

            }
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // While this dialog is active, HandyControl growl messages are placed in its
            // GrowlPanel; OnDeactivated unsets it with false.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }

        private void OnCheck(object sender, RoutedEventArgs e)
        {
            // Finds the list row that contains the element that raised the event; events from
            // outside a row return early and stay unhandled.
            if (ItemsControl.ContainerFromElement(lvDebtDetail, e.OriginalSource as DependencyObject) is not ListBoxItem
                c)
            {
                return;
            }

            if (c.DataContext is DebtDetail)
            {
                UIRefresh();
            }
            e.Handled = true;
        }

        private void OnUnCheck(object sender, RoutedEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvDebtDetail, e.OriginalSource as DependencyObject) is not ListBoxItem
                c)
            {
                return;
            }

            if (c.DataContext is DebtDetail)
            {
                UIRefresh();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Settles the single debt of the row whose button was clicked, offering that row's price
        /// to the payment dialog.
        /// </summary>
        private void OnClickWriteOff(object sender, RoutedEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvDebtDetail, e.OriginalSource as DependencyObject) is not ListBoxItem
                c)
                return;
            var o = c.DataContext;
            if (o is DebtDetail debtDetail)
            {
                var dialog = new SelectPayMethodDialog(this, debtDetail.price);
                dialog.SetLister(str =>
                {
                    var auth_code = "";
                    // The first three payment names need nothing more; "刷码" first opens
                    // GetMicroPayCodeDialog and, if no code is entered, the listener returns
                    // without sending a request.
                    switch (str)
                    {
                        case "现金":
                        case "银行卡":
                        case "会员余额":
                            break;
                        case "刷码":
                            var codeDialog = new GetMicroPayCodeDialog(this);
                            codeDialog.SetLister(a => { auth_code = a; });
                            codeDialog.ShowDialog();
                            if (auth_code.IsEmpty())
                            {
                                e.Handled = true;
                                return;
                            }

                            break;
                    }

                    // The request carries the card number, the record's no, the chosen payment
                    // name and, when present, the pay code.
                    var map = Map("vip_no", mCardNo);
                    map.Put("nos", debtDetail.no);
                    map.Put("pay_method", str);
                    if (auth_code.NotEmpty()) map.Put("auth_code", auth_code);
                    HttpRequester.Post<GetDebtDetailListResult>(ApiClient.CLEAR_DEBT, map,
                        (GetDebtDetailListResult data) =>
                        {
                            if (data.IsSucceed())
                            {
                                ToastSuccess("销账成功", 2);
                                // Reloading after success rebuilds the list, and the reload's own
                                // UIRefresh recomputes the totals.
                                AfterInit();
                            }
                            else
                            {
                                ToastWaring(data.getErrMsg(), 2);
                            }
                        },
                        (err) => { ToastWaring(err, 2); });
                });
                dialog.ShowDialog();
            }

            e.Handled = true;
        }

        private void WriteOffAll()
        {
            // With nothing selected only a warning is shown.
            List<DebtDetail> list = mDebtDetail.Where(detail => detail.IsSelected).ToList();
            if (!(list != null && list.Count > 0))
            {
                ToastWaring("请先选择要销账的订单");
                return;
            }

            // Joins the selected record numbers with a comma after each, so A1 and A2 become
            // "A1,A2,".
            var nos = list.Aggregate("", (current, debt) => current + debt.no + ",");
            // The amount offered to the payment dialog is the sum of the selected prices,
            // formatted as in UIRefresh.
            string money = list.Sum(detail => detail.price.Trim(2)).Format();
            var dialog = new SelectPayMethodDialog(this, money);
            dialog.SetLister(str =>
            {
                var auth_code = "";
                switch (str)
                {
                    case "现金":
                    case "银行卡":
                    case "会员余额":
                        break;
                    case "刷码":
                        var codeDialog = new GetMicroPayCodeDialog(this);
                        codeDialog.SetLister(a => { auth_code = a; });
                        codeDialog.ShowDialog();
                        if (auth_code.IsEmpty()) return;
                        break;
                }

                var map = Map("vip_no", mCardNo);
                map.Put("nos", nos);
                map.Put("pay_method", str);
                if (auth_code.NotEmpty()) map.Put("auth_code", auth_code);
                HttpRequester.Post<GetDebtDetailListResult>(ApiClient.CLEAR_DEBT, map,
                    (GetDebtDetailListResult data) =>
                    {
                        if (data.IsSucceed())
                        {
                            ToastSuccess("销账成功", 2);
                            AfterInit();
                        }
                        else
                        {
                            ToastWaring(data.getErrMsg(), 2);
                        }
                    },
                    (err) => { ToastWaring(err, 2); });
            });
            dialog.ShowDialog();
        }
    }
}
