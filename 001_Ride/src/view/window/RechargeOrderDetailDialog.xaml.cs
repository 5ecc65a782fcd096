/*
 * Fetches the detail of one order by its number, shows its recharge fields, and offers printing
 * and a refund. InitData registers the hotkeys and posts the detail request. A successful reply
 * stores the order in _mOrder and fills the view. Print and Refund do nothing until that order has
 * loaded. Refund closes this dialog first and then opens RefundReminderDialog under this dialog's
 * owner.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RestSharp;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;

namespace Ride.view.window
{
    /// <summary>
    /// Interaction logic for RechargeOrderDetailDialog.xaml
    /// </summary>
    public partial class RechargeOrderDetailDialog : BaseDialog
    {
        /// <summary>
        /// Shown in the header before the detail arrives and sent as the "no" parameter of the
        /// request.
        /// </summary>
        readonly string _orderNo;
        private OnlineOrder _mOrder;

        /// <summary>
        /// Caller-supplied text shown as the bill type.
        /// </summary>
        private readonly string _type;

        public RechargeOrderDetailDialog(Window owner, string orderNo, string type) : base(owner)
        {
            _orderNo = orderNo;
            _type = type;

            InitializeComponent();
        }

        protected override void InitData()
        {
            // The print key comes from MainShotCut, the same setting shown on the print button's
            // label.
            var shortCut = MainShotCut.Get();
            Map<Key, Action> data = new Map<Key, Action>();
            data.Put(shortCut.PrintLastOrder, Print, KeyAlreadyExistAction.REPLACE);
            data.Put(Key.R, Refund, KeyAlreadyExistAction.REPLACE);
            data.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, data);

            HttpRequester.Post<OrderDetailResult>(ApiClient.HISTORY_ORDER_DETAIL, Map("no", _orderNo),
                data =>
                {
                    // Replies that arrive after close are ignored.
                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        OnLoadDetailSuccess(data.order);
                    }
                    else
                    {
                        ToastWaring(data.getErrMsg());
                    }
                },
                err =>
                {
                    if (isClosed) return;
                    ToastWaring(err);
                });
        }

        private void Print()
        {
            // Printing needs a loaded order that carries recharge detail.
            if (_mOrder?.recharge_detail == null) return;
            try
            {
                var payOrderResult = new MemberRechargeResult
                {
                    order_detail = _mOrder.recharge_detail,
                    shop_name = _mOrder.shop_name
                };

                var printContent =
                    hardware.printer.RechargeTicketFormat.MemberRechargeOrder(payOrderResult, true);
                // A PrintType above zero picks the "Printlpt" target, otherwise "lpt"; the task is
                // queued with that name and 50.
                var printer = module.setting.GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
                TaskManager.Get().Add2Stack(new PrintTicketByFormatTextTask(printContent), printer, 50);
            }
            catch (Exception e)
            {
                ToastWaring("打印失败," + e.Message);
            }
        }

        private void OnLoadDetailSuccess(OnlineOrder order)
        {
            // Stored even when null, so the null checks in Print and Refund keep them inactive.
            _mOrder = order;
            if (order == null) return;

            tvOrderNo.Text = "订单编号：" + order.no;

            // A null staff number becomes ""; the staff name is shown when the lookup finds one,
            // otherwise the raw number.
            var tempShop = order.staff_no == null ? "" : order.staff_no;
            module.shop.model.Staff shop = module.shop.ShopConfigUtils.Get().GetStaffByNo(tempShop);
            var staffName = shop == null ? tempShop : shop.name;
            tvOrderInfo.Text = "账单类型：" + _type + "    " + "收银员：" + staffName + "    " + "完成时间：" + order.create_time;

            var recharge = _mOrder?.recharge_detail;
            // Orders without recharge detail show only the two header lines.
            if (recharge == null) return;

            fieldRechargeNo.FieldValue = recharge.no;
            fieldRechargeTime.FieldValue = recharge.create_time;
            fieldRechargeValue.FieldValue = recharge.recharge_price;

            // This only ever makes the refund button visible, when the price rounded to two
            // decimals is zero or more; nothing here hides it.
            if (DecimalUtils.Trim(recharge.recharge_price, 2) >= 0) RechargeRefund.Visibility = Visibility.Visible;

            var vip = recharge.vip;
            if (vip != null)
            {
                fieldName.FieldValue = vip.name;
                fieldTel.FieldValue = Utils.GetMaskTel(vip.tel);
                fieldCardNo.FieldValue = vip.getCardNo();
            }

            // 支付方式
            foreach (var pay in recharge.paydetail)
            {
                // One field is overwritten on each pass, so with two payment entries only the
                // second is shown.
                fieldPay.FieldName = pay.pay_method;
                fieldPay.FieldValue = pay.price;
            }
        }

        public override void InitView()
        {
            base.InitView();
            // Replaced with the server's number once the detail loads.
            tvOrderNo.Text = "订单编号：" + _orderNo;
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            RechargeRefund.Click += (sender, args) =>
            {
                Refund();
                args.Handled = true;
            };

            btnPrint.Click += (sender, args) => { Print(); };

            var shortCut = MainShotCut.Get();
            btnPrint.Content = $"打印({shortCut.PrintLastOrder})";
        }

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

        /// <summary>
        /// 退款
        /// </summary>
        private void Refund()
        {
            if (_mOrder == null) return;
            // Only these order-level fields are copied into the record handed to the refund
            // prompt.
            var rechargeResult = new RechargeResult
            {
                original_price = _mOrder.original_price,
                price = _mOrder.price,
                create_time = _mOrder.create_time,
                no = _mOrder.no,
                pay_method = _mOrder.pay_method
            };
            // Null when the order has no recharge detail or no member.
            var cardNo = _mOrder?.recharge_detail?.vip?.getCardNo();
            // This dialog closes before the prompt opens, so the prompt takes this dialog's owner.
            var owner = Owner;
            Close();
            new RefundReminderDialog(rechargeResult, cardNo, owner).ShowDialog();
        }
    }
}
