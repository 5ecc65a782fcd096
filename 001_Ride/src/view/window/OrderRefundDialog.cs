/*
 * Shows a WPF dialog that lists an order's goods and starts a refund for the goods the user
 * selects. The order comes from one of three sources: the constructor argument, a local database
 * query by order number, or an HTTP history-detail request. Each source ends in
 * OnLoadDetailSuccess, which stores the order and fills the grid and header text. Refund takes the
 * selected goods and opens a confirmation dialog whose refund action closes this dialog with a
 * result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.database.dbhelper;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.view.window
{
    public partial class OrderRefundDialog : RefundDialog
    {
        /// <summary>
        /// Order number used for the local lookup, the HTTP request and the header text shown
        /// before details load.
        /// </summary>
        private string _orderNo;

        /// <summary>
        /// Refund does nothing while this is null, and a local lookup that returns null leaves it
        /// null.
        /// </summary>
        private OnlineOrder mOrder = null;
        /// <summary>
        /// When true, the order is read from the local database and only original-method refund is
        /// offered.
        /// </summary>
        private bool IsLoadLocal = false;

        public OrderRefundDialog(Window owner, string orderNo, OnlineOrder order = null,  bool isLoadLocal = false): base(owner)
        {
            _orderNo = orderNo;
            mOrder = order;
            IsLoadLocal = isLoadLocal;
            InitializeComponent();
        }

        protected override DataGrid GetGv()
        {
            return gv;
        }

        protected override void OnRecount(int refundCount, float refundPrice)
        {
            // For example, 2 goods totalling 15.5 give a count of 2 and the amount formatted by
            // the Format extension.
            tvCountInfo.Text = string.Format("{0}款商品，共计退款：{1}", refundCount, refundPrice.Format());
        }

        protected override void AfterInit()
        {
            base.AfterInit();

            // A supplied order skips both lookups.
            if (mOrder != null)
            {
                OnLoadDetailSuccess(mOrder);
            }
            else
            {
                if (IsLoadLocal)
                    {
                        var localOrder = DaoManager.Get().OnlineOrderLocalDao().QueryOrderByNo(_orderNo);
                        OnLoadDetailSuccess(localOrder);
                    }
                else
                {
                    HttpRequester.Post<OrderDetailResult>(ApiClient.HISTORY_ORDER_DETAIL, Map("no", _orderNo),
                        data =>
                        {
                            // The callback can arrive after the dialog is closed, so UI updates
                            // are skipped then.
                            if (isClosed) return;
                            if (data.IsSucceed())
                            {
                                OnLoadDetailSuccess(data.order);
                            }
                            else
                            {
                                ToastWaring(data.getErrMsg(), 2);
                            }
                        },
                        err =>
                        {
                            if (isClosed) return;
                            ToastWaring(err, 2);
                        });
                }
            }

            var original_refund_method = AuthManager.Get().GetStaffAuth("original_refund_method");
            // A staff permission of "否" hides the original-method refund button.
            if (original_refund_method.Equals("否")) btnNext.Visibility = Visibility.Collapsed;
            if (!IsLoadLocal) return;
            // For local orders cash refund is hidden and btnNext is shown even if the permission
            // hid it above.
            btnCashRefund.Visibility = Visibility.Collapsed;
            btnNext.Visibility = Visibility.Visible;
        }

        public override void Refund(bool cashRefund = false)
        {
            if (mOrder == null) return;
            // Only goods the user marked as selected are refunded.
            var prolist = mListPro.Where(g => g.IsSelected).ToList();
            if (prolist.Count == 0)
            {
                ToastInfo("请先选中退货商品", 2);
                return;
            }

            var dialog = new RefundConfirmDialog(this, mOrder, prolist, cashRefund, IsLoadLocal)
            {
                refundAction = CloseAndResult
            };
            dialog.ShowDialog();
        }

        private void OnLoadDetailSuccess(OnlineOrder order)
        {
            mOrder = order;
            // A null order leaves the grid empty.
            if (order == null)
            {
                // ignored
            }
            else
            {
                var list = order.prolist.Select(p => new RefundGoods(p)).ToList();
                OnLoadGoodsSuccess(list);
                tvOrderNo.Text = string.Format("订单编号：{0}", order.no);

                // A missing staff number becomes empty before the lookup, and the raw number is
                // shown if no staff matches.
                var staffNo = order.staff_no ?? "";
                var staff = ShopConfigUtils.Get().GetStaffByNo(staffNo);
                var staffName = staff != null ? staff.name : staffNo;
                tvOrderInfo.Text = string.Format("收银员：{0}    完成时间：{1}", staffName, order.create_time);
            }
        }

        public override void InitView()
        {
            base.InitView();
            tvOrderNo.Text = string.Format("订单编号：{0}", _orderNo);
            btnCashRefund.Content = string.Format("现金退款({0})", MainShotCut.Get().Refund);
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            btnCashRefund.Click += (sender, args) =>
            {                
                // Cash refund passes true, while btnNext passes false to refund by the original
                // method.
                Refund(true);
                args.Handled = true;
            };
            btnNext.Click += (sender, args) =>
            {
                Refund(false);
                args.Handled = true;
            };

            gv.PreviewKeyDown += EditTextOnPreviewKeyDown;
        }

        private void EditTextOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key presses in the grid are passed to the shared hotkey handler together with
            // enableHotKeyFuse.
            HotKeyManager.Get().Handle(this, e, enableHotKeyFuse);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl toasts attach to this window's panel only while it is active and are released
            // on deactivation.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
