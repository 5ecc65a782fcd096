/*
 * Collects a refund reason (normal or misoperation) and a refund method before a refund starts.
 * The methods offered depend on a staff permission. F1 flips the reason, F2 cycles the methods and
 * Enter confirms. On confirm, the user is asked whether to refund by order: yes opens
 * NewRefundDialog with the chosen reason and method, and no marks the current order as a cash
 * refund slip.
 */
using Ride.util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.order;

namespace Ride.view.dialog
{
    /// <summary>
    /// EnterRefundDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EnterRefundDialog : BaseDialog
    {
        public List<string> MyStringList { get; set; }

        public EnterRefundDialog(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // The full method list applies unless the staff permission is "否"; in that case only
            // cash refund is offered.
            MyStringList = new List<string> { "现金退款", "刷码支付", "余额支付", "购物卡" };
            string _refund_methods = AuthManager.Get().GetStaffAuth("original_refund_method");
            if (_refund_methods.Equals("否"))
            {
                MyStringList.Clear();
                MyStringList.Add("现金退款");
            }

            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F1, SelectedCheckRefundType, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F2, SelectedCheckRefundPay, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);

            // The source is assigned after the list is final, so the permission filter is
            // reflected in what is shown.
            ListPayType.ItemsSource = MyStringList;
        }

        public override void InitView()
        {
            btEsc.Click += (sender, args) => { Close(); args.Handled = true; };
            btEnter.Click += (sender, args) => { OnClickConfirm(); args.Handled = true; };
            ViewOnClick.OnClickDown(tvClose, (sender, args) => { Close(); args.Handled = true; });

            //默认选中第一个
            ListPayType.SelectedIndex = 0;
        }

        /// <summary>
        /// F2 advances the selected method and wraps to the first. With 4 items, index 3 goes to 0;
        /// with a single item the index stays 0.
        /// </summary>
        private void SelectedCheckRefundPay()
        {
            var index = ListPayType.SelectedIndex;
            if (index < ListPayType.Items.Count - 1)
            {
                index++;
            }
            else
            {
                index = 0;
            }

            ListPayType.SelectedIndex = index;
        }

        /// <summary>
        /// F1 handler that moves the reason between the normal and misoperation boxes.
        /// </summary>
        private void SelectedCheckRefundType()
        {
            if (cbNormalRefund.IsChecked.GetValueOrDefault())
            {
                cbMisoperationRefund.IsChecked = true;
            }
            else
            {
                cbNormalRefund.IsChecked = true;
            }
        }

        private void OnClickConfirm()
        {
            // The reason text comes from the normal-refund box. If no string item is selected, the
            // method falls back to cash refund.
            var _remark = cbNormalRefund.IsChecked.GetValueOrDefault() ? "正常退货" : "误操作退货";
            var selectedItem = ListPayType.SelectedItem;
            var _type = "现金退款";
            if (selectedItem is string str)
                _type = str;

            this.AlertDialog("请问是否按单退货",
                () =>
                {
                    // This dialog closes first, then NewRefundDialog opens with it passed along
                    // with the reason and method.
                    Close();
                    new NewRefundDialog(_remark, _type, this).ShowDialog();
                },
                () =>
                {
                    // Choosing not to refund by order turns the current order into a cash refund
                    // slip instead.
                    OrderManager.Get().GetOrder().type = "现金退货单";
                    Close();
                }
                , "确定", "取消", "");
        }

        /// <summary>
        /// Growl notifications appear in this dialog's panel while it is active and are released
        /// when it loses activation.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }

       
    }
}
