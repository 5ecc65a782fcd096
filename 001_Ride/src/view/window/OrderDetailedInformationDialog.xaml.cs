/*
 * Shows one order's details in a dialog and lets the operator act on it. The constructor stores
 * the order number and category. AfterInit then requests the order detail. On success it stores
 * the cancel reasons, print rows and order, sets the two action labels and fills the text fields.
 * Escape, Return, two configurable shortcuts and clicks on four buttons lead to Close, OnEnter,
 * Print and Refund. Refund and OnEnter pick an operation code by matching the exact label text in
 * Function1 or Function2, and OrderOperate posts it, closing the dialog when the server reports
 * success.
 */
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.net;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using static Ride.net.RestCsharp.HttpRequester;
using Ride.hardware.printer;

namespace Ride.view.window
{
    // 详细信息框弹窗
    public partial class OrderDetailedInformationDialog : BaseDialog
    {
        /// <summary>
        /// Cancel reasons handed to the refund-reason dialog; starts empty in InitData and is
        /// replaced by the server's list when the detail request succeeds.
        /// </summary>
        public List<CancelData> mCancelDataList;
        /// <summary>
        /// Stays null until the detail request succeeds; ButtonPrompt and RefreshUi return early
        /// while it is null.
        /// </summary>
        public OnlineOrder mOnlineOrder;
        public string mOrderNo;
        /// <summary>
        /// Category text that drives the label switch in ButtonPrompt, the pickup-code choice in
        /// RefreshUi and the printing path in Print.
        /// </summary>
        public string mOrderType;
        /// <summary>
        /// Rows passed to WaitDealOrderUtils.Print for every category except online mall orders.
        /// </summary>
        public List<List<string>> mPrintData;

        /// <summary>
        /// Action labels set by ButtonPrompt; Refund and OnEnter compare them as exact strings, so
        /// a label text changed there must change in those switches too. While empty they match no
        /// case and the buttons do nothing.
        /// </summary>
        public string Function1 = "";
        public string Function2 = "";

        public OrderDetailedInformationDialog(Window owner, string no, string type) : base(owner)
        {
            // Key for both the detail request and every operation posted by OrderOperate.
            mOrderNo = no;
            mOrderType = type;
            InitializeComponent();
        }

        // 初始化数据
        protected override void InitData()
        {
            mCancelDataList = new List<CancelData>();
            Map<Key, Action> map = new Map<Key, Action>();
            // If a configured shortcut equals Escape, Return or the other shortcut, REPLACE lets
            // the later Put win, so a Refund shortcut equal to the print shortcut ends up bound
            // only to Refund.
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            map.Put(MainShotCut.Get().PrintLastOrder, Print, KeyAlreadyExistAction.REPLACE);
            map.Put(MainShotCut.Get().Refund, Refund, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        // 初始化视图
        public override void InitView()
        {
            // Each handler marks the event handled so the click is not processed further up the
            // element tree.
            ViewOnClick.OnClickDown(crlBack, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(gPrint, delegate (object sender, MouseButtonEventArgs args)
            {
                Print();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(gFunction1, delegate (object sender, MouseButtonEventArgs args)
            {
                Refund();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(gFunction2, delegate (object sender, MouseButtonEventArgs args)
            {
                OnEnter();
                args.Handled = true;
            });
        }

        // 界面初始化后的操作
        protected override void AfterInit()
        {
            base.AfterInit();
            // The response can arrive after the dialog is closed, so both callbacks check isClosed
            // before touching the view.
            Post(ApiClient.GET_ORDER_DETAIL, Map("no", mOrderNo), delegate (OrderDetailResult data)
            {
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    mCancelDataList = data.cancel_data;
                    mPrintData = data.print_data;
                    mOnlineOrder = data.order;
                    // Runs only after mOnlineOrder is assigned, because both ButtonPrompt and
                    // RefreshUi read it.
                    ButtonPrompt();
                    RefreshUi();
                }
                else
                {
                    ToastWaring(data.getErrMsg());
                }
            }, delegate (string err)
            {
                if (isClosed) return;
                ToastWaring(err);
            });
        }

        /// <summary>
        /// 按钮附加提示
        /// </summary>
        private void ButtonPrompt()
        {
            OnlineOrder order = mOnlineOrder;
            if (order == null) return;

            string status = order.status;

            // An unmatched category leaves both labels empty. In-store orders hide both action
            // buttons, and a completed dine-in or pickup order also hides the delivery panel.
            // Delivery orders change nothing here. A status not listed under a case leaves the
            // buttons visible with empty labels.
            switch (mOrderType)
            {
                case "店内订单":
                    if (status.Equals("已完成"))
                    {
                        if ("堂食".Equals(order.OrderType) || "自取".Equals(order.OrderType))
                        {
                            gDistributionMessage.Visibility = Visibility.Collapsed;
                        }
                    }
                    gFunction1.Visibility = Visibility.Collapsed;
                    gFunction2.Visibility = Visibility.Collapsed;
                    break;
                case "外送订单":
                    break;
                case "第三方订单":
                    switch (status)
                    {
                        case "待确认":
                            Function1 = "取消并退款";
                            Function2 = "同意并打印";
                            break;
                        case "制作中":
                            gFunction1.Visibility = Visibility.Collapsed;
                            Function2 = "开始配送";
                            break;
                        case "配送中":
                            gFunction1.Visibility = Visibility.Collapsed;
                            Function2 = "完成配送";
                            break;
                    }
                    break;
                case "线上商城订单":
                    // For mall orders the delivery type is checked before the status, and the
                    // after-sale branch sets its labels whatever the status is.
                    switch (order.delivery_type)
                    {
                        case "外送":
                            switch (status)
                            {
                                case "备货中":
                                    Function1 = "取消并退款";
                                    Function2 = "发货";
                                    break;
                                case "配送中":
                                    gFunction1.Visibility = Visibility.Collapsed;
                                    Function2 = "完成订单";
                                    break;
                            }
                            break;
                        case "售后":
                            Function1 = "拒绝退款";
                            Function2 = "同意退款";
                            break;
                        case "自提":
                            switch (status)
                            {
                                case "备货中":
                                    Function1 = "取消并退款";
                                    Function2 = "完成备货";
                                    break;
                                case "待提货":
                                    gFunction1.Visibility = Visibility.Collapsed;
                                    Function2 = "提货核销";
                                    break;
                            }
                            break;
                    }
                    break;
            }

            // Each label gets its shortcut appended, so an empty Function1 with a Refund shortcut
            // shown as F2 reads just "(F2)".
            tbPrint.Text = "打印" + $"({MainShotCut.Get().PrintLastOrder})";
            tbFunction1.Text = Function1 + $"({MainShotCut.Get().Refund})";
            tbFunction2.Text = Function2 + "(Enter)";
        }

        // 刷新操作界面
        private void RefreshUi()
        {
            OnlineOrder order = mOnlineOrder;
            if (order == null) return;

            lvOrderGoods.ItemsSource = order.product_list;
            tbModeOfDistribution.Text = "配送方式：" + order.delivery_type;
            tbUserMessage.Text = "用户信息：" + order.name + "/" + order.tel;
            // In-store orders show the daily serial number as the pickup code; all other
            // categories show the order's code field.
            tbGetOrderCode.Text = mOrderType.Equals("店内订单") ? "取货码：" + order.day_serial_num : "取货码：" + order.code;
            tbDeliveryAddress.Text = "送货地址：" + order.address;
            tbAppointmentTime.Text = "预约时间：" + order.service_time;
            tbRemark.Text = "备注：" + order.remark;
            tbOrderNo.Text = "订单编号：" + order.no;
            tbOrderType.Text = "订单类型：" + order.type;
            tbOrderStatus.Text = "订单状态：" + order.status;
            tbOrderCreatTime.Text = "下单时间：" + order.create_time;
            // Amounts are concatenated as they are, with no number formatting, before the currency
            // suffix.
            tbTotalPrice.Text = order.price + "元";
            tbDistributionPrice.Text = order.delivery_price + "元";
            tbPackagPrice.Text = order.package_price + "元";
            tbDiscountsPrice.Text = order.discount_price + "元";
        }

        // 打印订单
        public void Print()
        {
            // Mall orders print from the order object itself; other categories print the
            // server-supplied rows in mPrintData.
            if (mOrderType.Equals("线上商城订单"))
            {
                PrintManager.PrintMallDataTicket(mOnlineOrder);
            }
            else
            {
                WaitDealOrderUtils.Print(mPrintData, false);
            }
        }

        // 退款操作
        public void Refund()
        {
            // Both reasons are passed as the remark of the posted operation: the cancel label
            // opens the reason list and posts mall_order_cancel, and the reject label posts
            // mall_aftersale_reject. Any other label does nothing.
            switch (Function1)
            {
                case "备货中":
                case "取消并退款":
                    WriteRefundReasonDialog writeRefundReason = new WriteRefundReasonDialog(this, mCancelDataList);
                    writeRefundReason.SetListion((string reason) => { OrderOperate("mall_order_cancel", reason); });
                    writeRefundReason.ShowDialog();
                    break;
                case "拒绝退款":
                    RefundAfterSaleDialog refundAfterSale = new RefundAfterSaleDialog(this);
                    refundAfterSale.SetListion((string reason) => { OrderOperate("mall_aftersale_reject", reason); });
                    refundAfterSale.ShowDialog();
                    break;
            }
        }

        // 点击确定操作
        public void OnEnter()
        {
            // Each label maps to one operation code; "发货" first asks for a delivery mode through
            // DeliveryOutOfMall.
            switch (Function2)
            {
                case "发货":
                    DeliveryOutOfMall();
                    break;
                case "完成备货":
                    OrderOperate("mall_complete_stock");
                    break;
                case "提货核销":
                    OrderOperate("mall_order_verifiy");
                    break;
                case "完成订单":
                    OrderOperate("mall_finish_delivery");
                    break;
                case "同意退款":
                    OrderOperate("mall_aftersale_agree");
                    break;
                case "开始配送":
                    OrderOperate("delivery");
                    break;
                case "完成配送":
                    OrderOperate("finishdelivery");
                    break;
                case "同意并打印":
                    // The ticket is printed before confirm is posted, so it is printed even when
                    // the confirm request fails.
                    Print();
                    OrderOperate("confirm");
                    break;
            }
        }

        // 订单操作
        public void OrderOperate(string op, string remark = "")
        {
            string no = mOrderNo;
            // The remark is added only when non-empty, so operations without a reason send just
            // the order number and op.
            ParamsMap map = Map().Put("no", no).Put("op", op);
            if (remark.NotEmpty()) map.Put("remakr", remark);

            try
            {
                // PostSync returns the result directly, so the request finishes before this method
                // returns. On success a global toast is shown and the dialog closes. On failure it
                // stays open so the operator can retry.
                BaseResult result = PostSync<BaseResult>(ApiClient.ORDER_DELIVERY_OP, map);
                if (result.IsSucceed())
                {
                    Toast.SuccessGlobal("操作成功");
                    Close();
                }
                else
                {
                    Toast.WaringGlobal(result.getErrMsg());
                    LogHelper.Info("操作失败：" + result.getErrMsg());
                }
            }
            catch (Exception e)
            {
                // Exceptions from the request show a local toast and are logged with the exception
                // message instead of propagating to the caller.
                ToastWaring("操作失败，请稍后再试");
                LogHelper.Info("操作失败：" + e.Message);
            }
        }

        // 配送操作
        public void DeliveryOutOfMall()
        {
            SelectDistributionModeDialog selectDistributionModeDialog = new SelectDistributionModeDialog(this);
            selectDistributionModeDialog.SetListion((string name) =>
            {
                // Only the exact text "自配送" selects self-delivery; any other name from the mode
                // dialog maps to mall_dd_delivery.
                string op = name.Equals("自配送") ? "mall_self_delivery" : "mall_dd_delivery";
                OrderOperate(op);
            });
            selectDistributionModeDialog.ShowDialog();
        }
    }
}
