/*
 * Shows a product-return dialog for a list of RefundGoods supplied by the caller. A base refund
 * window drives the grid and totals through the hooks overridden here. AfterInit loads the list
 * into the grid and selects every row, and OnRecount shows the count and amount it is given.
 * Refund passes the selected goods to RefundConfirmDialog, whose refundAction closes this window
 * with a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ride.module.hotkey;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.util;
using HandyControl.Controls;

namespace Ride.view.window
{
    /// <summary>
    /// ProductRefundDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ProductRefundDialog
    {
        
        public ProductRefundDialog(System.Windows.Window owner, List<RefundGoods> list) : base(owner)
        {
            // The list is stored before InitializeComponent, so it is already set when the XAML
            // loads.
            mListPro = list;
            InitializeComponent();
        }

        protected override System.Windows.Controls.DataGrid GetGv()
        {
            return gv;
        }

        protected override void OnRecount(int refundCount, float refundPrice)
        {
            // Example: 3 items totalling 12.5 show as the count followed by the amount formatted
            // by DecimalUtils.
            tvCountInfo.Text = $"{refundCount}款商品，共计退款：{DecimalUtils.Format(refundPrice)}";
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            OnLoadGoodsSuccess(mListPro);
            SelectAll();
        }
        /// <summary>
        /// 退货
        /// </summary>
        /// <param name="cashRefund">是否现金全退</param>
        public override void Refund(bool cashRefund = false)
        {
            // Only ticked rows are refunded; with none ticked the user gets a toast and no confirm
            // dialog opens.
            var list = mListPro.Where(g => g.IsSelected).ToList();
            if (list.Count == 0)
            {
                ToastInfo("请先选中退货商品");
                return;
            }
            var confirmDialog = new RefundConfirmDialog(this, null, list, true)
            {
                mAllowOverFlow = true,
                refundAction = CloseAndResult
            };
            confirmDialog.ShowDialog();
        }

        public override void InitView()
        {
            base.InitView();
            //收款员
            var cashierNo = ShopConfigUtils.Get().GetCurStaff()?.no;
            var staff = ShopConfigUtils.Get().GetStaffByNo(cashierNo);
            // Falls back to the raw staff number when no staff record matches it.
            var cashier = staff != null ? staff.name : cashierNo;
            tvOrderInfo.Text = $"收银员：{cashier}";

            tvOrderNo.Text = "商品退货";

            btnCashRefund.Content = $"现金退款({MainShotCut.Get().Refund})";

            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            btnCashRefund.Click += (sender, args) =>
            {
                Refund(true);
            };
            btnNext.Visibility = Visibility.Collapsed;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // While this window is active, Growl toasts go to its GrowlPanel; deactivation
            // releases the panel again.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
