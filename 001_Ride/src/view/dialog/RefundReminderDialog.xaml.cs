/*
 * Refunds a member recharge. Given a recharge record and a member card number, it offers a cash
 * refund plus the record's own method: bank card when the record says so, or a mobile option for
 * any method other than cash. It collects the amount to return and the balance to deduct, checks
 * both against the record, and posts them with the record number to the recharge-refund endpoint.
 * On success it prints a refund ticket from the same parameters and closes. Server and transport
 * errors are shown as toasts. Click handlers make the check boxes behave like radio buttons.
 */
using HandyControl.Controls;
using Ride.hardware.printer;
using Ride.module.hotkey;
using Ride.net;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TextBox = HandyControl.Controls.TextBox;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.dialog
{
    public partial class RefundReminderDialog : BaseDialog
    {
        /*
        * 传参信息
        * */
        private RechargeResult RechargeResult;
        private  string VipNo; 
        public RefundReminderDialog(RechargeResult rechargeResult,string vipNo, System.Windows.Window owner = null) : base(owner)
        {
            RechargeResult = rechargeResult;
            VipNo = vipNo;
            InitializeComponent();
        }
        protected override void InitData()
        {
                var listHotKey = new Map<Key, System.Action>();
                listHotKey.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
                listHotKey.Put(Key.Enter, OnEnter, KeyAlreadyExistAction.REPLACE);
                HotKeyManager.Get().Register(this, listHotKey);
            
        }
        public override void InitView()
        {
            var data = RechargeResult;
            // Without a record, no controls are wired and only the warning is shown.
            if (data == null)
            {
                ToastWaring("充值记录错误");
                return;
            }
            // Bank-card records also show the bank option, cash records show no extra option, and
            // every other method shows the mobile option.
            switch (data.pay_method)
            {
                case "银行卡":
                    cbBinkPay.Visibility = Visibility.Visible;
                    break;
                case "现金支付":
                    break;
                default:
                    cbMobilePay.Visibility = Visibility.Visible;
                    break;
            }
            // Each Click handler checks its own box and clears the other two, so at most one
            // method is selected.
            cbCashPay.Click += (sender, args) =>
            {
                cbCashPay.IsChecked = true;
                cbBinkPay.IsChecked = false;
                cbMobilePay.IsChecked = false;
            };

            cbBinkPay.Click += (sender, args) =>
            {
                cbBinkPay.IsChecked = true;
                cbCashPay.IsChecked = false;
                cbMobilePay.IsChecked = false;
            };
            cbMobilePay.Click += (sender, args) =>
            {
                cbMobilePay.IsChecked = true;
                cbBinkPay.IsChecked = false;
                cbCashPay.IsChecked = false;
            };
            btOnEnter.Click += (sender, args) =>
            {
                OnEnter();
                args.Handled = true;
            };
            // The arrow keys move focus between the two amount fields.
            tbReturnPrice.PreviewKeyDown += (sender, args) => {
                if (Keyboard.IsKeyDown(Key.Down)) tbDeductBalance.Focus();
            };
            tbDeductBalance.PreviewKeyDown += (sender, args) => {
                if (Keyboard.IsKeyDown(Key.Up)) tbReturnPrice.Focus();
            };

            ViewOnClick.OnClickDown(crlBack, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            tbReturnPrice.Focus();
        }

        /*
        * 确定
        * */

        private void OnEnter() {
            var data = RechargeResult;
            // Only a checked cash box changes the method; otherwise, including when nothing is
            // checked, the record's own pay_method is sent.
            var payMethod = cbCashPay.IsChecked.GetValueOrDefault() ?"现金支付": data.pay_method;
            var tempReturnPrice = tbReturnPrice.Text;
            if (tempReturnPrice.IsEmpty())
            {
                ToastWaring("退款金额为空");
                return;
            }
            if (DecimalUtils.Trim(tempReturnPrice) < 0)
            {
                ToastWaring("退款金额不能为负数");
                return;
            }
            // The refund is capped at the record's price. For example, with a price of "100" and
            // an input of "120", the box is reset to 100 and a warning appears, so the operator
            // has to confirm again.
            if (DecimalUtils.Trim(tempReturnPrice) > DecimalUtils.Trim(data.price))
            {
                tbReturnPrice.Text = data.price;
                ToastWaring("最大可退金额为" + data.price);
                return;  
            }
            var tempDeductBalance = tbDeductBalance.Text;
            if (tempDeductBalance.IsEmpty())
            {
                ToastWaring("可退金额不能为空");
                return;
            }
            if (DecimalUtils.Trim(tempDeductBalance) < 0)
            {
                ToastWaring("可退金额不能为负数");
                return;
            }
            // The deducted balance is capped in the same way by the record's original_price.
            if (DecimalUtils.Trim(tempDeductBalance) > DecimalUtils.Trim(data.original_price))
            {
                tbDeductBalance.Text = data.original_price;
                ToastWaring("最大可退金额为" + data.original_price);
                return;
            }


            var map = new ParamsMap().Put("vip_no", VipNo);
            map.Put("no", data.no);
            map.Put("pay_method", payMethod);
            map.Put("price", tempReturnPrice);
            map.Put("original_price", tempDeductBalance);
            // create_time is the current formatted date, or an empty string if none is returned.
            map.Put("create_time", DateUtils.GetCurFormatDate() ?? "");

            HttpRequester.Post<BaseResult>(ApiClient.RECHARGE_REFUND, map, (result) =>
            {
                // The callback does nothing if the dialog was closed while the request was in
                // flight.
                if (isClosed) return;

                if (result.IsSucceed())
                {
                    ToastSuccess("退款成功");
                    // The ticket is printed from the same parameter map that was posted, so it
                    // shows the submitted values.
                    PrintManager.Get().PrintMemberRefundTicket(map);
                    Close();
                }
                else
                {
                    ToastWaring(result.getErrMsg());
                }
            }, (err) =>
            {
                if (isClosed) return;

                ToastWaring(err);
            });
        }
    }
}
