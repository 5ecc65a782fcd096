/*
 * Shows one order's details and lets the cashier reprint it, return goods from it or void it. The
 * order is loaded either from the local database or from the server's order history, and
 * OnLoadDetailSuccess stores it in mOrder and fills the lists; until that happens, Refund, Revoke
 * and Print do nothing. The buttons wired in InitView and the hotkeys registered in InitData call
 * the same handlers. Returns are handed to OrderRefundDialog. Voids run here: a direct-channel
 * payment is refunded through that channel and then scrapped on the server; otherwise any HmgPos
 * terminal refund is done first and the server void follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Ride.hardware.printer;
using Ride.module.database.dbhelper;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.payresult;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.Resources;
using Ride.util;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using RefundResult = Ride.net.result.RefundResult;

namespace Ride.view.window
{
    /// <summary>
    /// Interaction logic for OrderDetailDialog.xaml
    /// </summary>
    public partial class OrderDetailDialog : BaseDialog
    {
        /// <summary>
        /// Order number passed in by the caller. It is shown in the header before the details
        /// arrive, and it is used for the load query and to derive the channel refund order number.
        /// </summary>
        private string _orderNo;
        private OnlineOrder mOrder; //有用，在加载子页面需要连接打印机的时候判断该局部变量是否为空，避免操作对象空指针
        /// <summary>
        /// Bill type text as given by the caller. It is shown in the info line and sets the two
        /// flags below.
        /// </summary>
        private string _type;
        /// <summary>
        /// True only for a return order ("退货单"). Print passes it on so a return order is printed as
        /// such.
        /// </summary>
        private bool mIsRefundOrder;
        /// <summary>
        /// Return and void buttons stay visible only when this is true: the type contains the
        /// sales-order text or equals the dine-order text.
        /// </summary>
        private bool mIsAllowRefund;
        /// <summary>
        /// 好买购终端是否已退款成功
        /// </summary>
        private bool mHmgRefunded;
        /// <summary>
        /// The isLoadLocal argument picks the data source and also changes the checks used by
        /// Refund and Revoke. Local orders are checked on their type, IsRefundOrder and
        /// direct_payment, while server orders are checked only on has_refund.
        /// </summary>
        public OrderDetailDialog(Window owner, string orderNo, string type, bool isLoadLocal = false) : base(owner)
        {
            _orderNo = orderNo;
            _type = type;
            this.IsLoadLocal = isLoadLocal;
            mIsRefundOrder = type.Equals("退货单");
            mIsAllowRefund = type.Contains("销售单") || type.Equals("点餐单");
            InitializeComponent();
        }

        /// <summary>
        /// Holds the direct-channel payment chosen for a void. Refund(string) clears it and refills
        /// it on every call.
        /// </summary>
        public List<RefundPay> mTQListPay { get; set; }

        private bool IsLoadLocal = false;
        /// <summary>
        /// Registers the hotkeys before loading any data, so the shortcuts exist as soon as the
        /// dialog opens. Each handler returns early until mOrder is set.
        /// </summary>
        protected override void InitData()
        {
            MainShotCut _mainShotCut = MainShotCut.Get();
            Map<Key, Action> _map = new Map<Key, Action>();
            // REPLACE lets these bindings override any existing entry for the same key in this
            // map. Key.R triggers a void, and the configured shortcuts trigger a return or a
            // reprint.
            _map.Put(_mainShotCut.Refund, this.Refund,
                KeyAlreadyExistAction.REPLACE);
            _map.Put(Key.R, this.Revoke, KeyAlreadyExistAction.REPLACE);
            _map.Put(_mainShotCut.PrintLastOrder, this.Print,
                KeyAlreadyExistAction.REPLACE);
            _map.Put(Key.Escape, this.Close, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, _map);
            this.mTQListPay = new List<RefundPay>();
            // Local mode reads the order synchronously, and a missing row leaves mOrder null.
            // Server mode fills the order later in the Post callback.
            if (IsLoadLocal)
            {//本地数据
                OnlineOrder _order =
                    DaoManager.Get().OnlineOrderLocalDao().QueryOrderByNo(_orderNo);
                this.OnLoadDetailSuccess(_order);
                return;
            }
            HttpRequester.Post<OrderDetailResult>(ApiClient.HISTORY_ORDER_DETAIL,
                Map("no", _orderNo),
                data =>
                {
                    // The reply can arrive after the user has closed the dialog, so both callbacks
                    // stop here instead of touching a closed window.
                    if (this.isClosed)
                        return;
                    if (data.IsSucceed())
                    {
                        this.OnLoadDetailSuccess(data.order);
                    }
                    else
                    {
                        ToastWaring(data.getErrMsg(), 2);
                    }

                }, err =>
                {
                    if (this.isClosed)
                        return;
                    ToastWaring(err, 2);
                });
        }

        /// <summary>
        /// 退货
        /// </summary>
        private void Refund()
        {
            // Stays inert until the order details have loaded.
            if (null == mOrder)
                return;
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                Toast.Waring("练习模式下不支持退货", 2);
            }
            else
            {
                // The local and server modes use different flags to decide whether the order was
                // already returned or voided.
                if (this.IsLoadLocal)
                {//本地数据 退货
                    // The order passes this check unless it is a sales order already marked as
                    // refunded. Non-sales orders are rejected by the next check instead.
                    if (!mOrder.type.Equals("销售单") || !mOrder.IsRefundOrder)
                    {
                        // O.K,be continued
                    }
                    else
                    {
                        ToastWaring("该订单已经退过货或撤过单了，不能再次操作", 2);
                        return;
                    }

                    if (!mOrder.type.Equals("销售单"))
                    {
                        ToastWaring("退货单撤销单不允许退货操作", 2);
                        return;
                    }


                    // In local mode, only sales orders paid through the direct channel
                    // (direct_payment not 0) can be returned.
                    if (mOrder.type.Equals("销售单") && mOrder.direct_payment == 0)
                    {
                        ToastWaring("当前模式只支持天阙直连通道支付的订单", 2);
                        return;
                    }
                }
                else
                {
                    // For server data, any non-zero has_refund means a return or void was already
                    // done.
                    if (mOrder.has_refund == 0)
                    {
                        //表示还未做过退货和撤单操作，可进行退货
                    }
                    else
                    {
                        ToastWaring("该订单已经退过货或撤过单了，不能再次操作", 2);
                        return;
                    }
                }

                //是否包含团购券支付
                var hasTgOrder = mOrder.paymethod_list.Any((pay) => pay.pay_no.NotEmpty() && pay.pay_no.StartsWith("TG"));
                if (hasTgOrder)
                {
                    ToastWaring("使用了团购券的订单不支持退货，若需退货请撤单", 3);
                    return;
                }

                // Authorization runs in order. A user without the return right must get approval
                // first. Otherwise, if the shop has a return password configured, it is asked for
                // by typing or by card swipe. With no password set, the return dialog opens
                // directly. Each path sets refundAction to Close, so this detail dialog can be
                // closed when the return finishes.
                if (
                    AuthManager.Get().unable("退货")
                )
                {
                    ApplyForRightDialog dialog2 = new ApplyForRightDialog(this,
                        "退货");
                    dialog2.SetListener(param =>
                        new OrderRefundDialog(this, _orderNo, mOrder, IsLoadLocal)
                        { refundAction = Close }.ShowDialog());
                    dialog2.ShowDialog();
                }
                else if (
                    !ShopConfigUtils.Get()
                        .RefundOrderPsw()
                        .Equals("")
                )
                {
                    if (ShopConfigUtils.Get().GetIsHandInputPsw())
                    {
                        new RefundOrderPswDialog(() => new OrderRefundDialog(this, _orderNo, mOrder, IsLoadLocal)
                        { refundAction = Close }.ShowDialog(), this).ShowDialog();
                    }
                    else
                    {
                        BrushCardInputPswDialog _brushCardInputPswDialog =
                            new BrushCardInputPswDialog(this, "退货撤单");
                        // The card-swipe dialog reports whether the password matched. A false
                        // result simply ends the flow without opening the return dialog.
                        _brushCardInputPswDialog.SetListing(isRight =>
                        {
                            if (isRight)
                                new OrderRefundDialog(this, _orderNo, mOrder, IsLoadLocal)
                                { refundAction = Close }.ShowDialog();
                        });
                        _brushCardInputPswDialog.ShowDialog();
                    }
                }
                else
                {
                    new OrderRefundDialog(this, _orderNo, mOrder, IsLoadLocal) { refundAction = Close }.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 撤单
        /// </summary>
        private void Revoke()
        {
            // Uses the same preconditions and authorization as Refund. The difference is that a
            // successful check calls Refund(orderNo) to void the whole order instead of opening
            // the return dialog.
            if (null == mOrder)
                return;
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                Toast.Waring("练习模式下不支持撤单", 2);
            }
            else
            {
                if (IsLoadLocal)
                { //本地数据 撤单
                    if (!mOrder.type.Equals("销售单") || !mOrder.IsRefundOrder)
                    {
                        // O.K,be continued
                    }
                    else
                    {
                        ToastWaring("该订单已经退过货或撤过单了，不能再次操作", 2);
                        return;
                    }

                    // Every non-sales order stops here with the "already returned or voided"
                    // message, even one that was never processed.
                    if (!mOrder.type.Equals("销售单"))
                    {
                        ToastWaring("该订单已经退过货或撤过单了，不能再次操作", 2);
                        return;
                    }

                    if (mOrder.type.Equals("销售单") && mOrder.direct_payment == 0)
                    {
                        ToastWaring("当前模式只支持天阙直连通道支付的订单", 2);
                        return;
                    }
                }
                else
                {
                    if (mOrder.has_refund == 0)
                    {
                        //表示还未做过退货和撤单操作，可进行撤单
                    }
                    else
                    {
                        ToastWaring("该订单已经退过货或撤过单了，不能再次操作", 2);
                        return;
                    }
                }

                // Captured now so the callbacks that run later void this exact order number.
                var orderNo = mOrder.no;
                if (
                    AuthManager.Get().unable("撤单")
                )
                {
                    ApplyForRightDialog dialog2 = new ApplyForRightDialog(this, "撤单");
                    dialog2.SetListener(param =>
                    {
                        Refund(orderNo);
                    });
                    dialog2.ShowDialog();
                }
                else if (
                    !ShopConfigUtils.Get()
                        .RefundOrderPsw()
                        .Equals("")
                )
                {
                    if (ShopConfigUtils.Get().GetIsHandInputPsw())
                    {
                        new RefundOrderPswDialog(() => Refund(orderNo), this).ShowDialog();
                    }
                    else
                    {
                        BrushCardInputPswDialog _brushCardInputPswDialog =
                            new BrushCardInputPswDialog(this, "退货撤单");
                        _brushCardInputPswDialog.SetListing(isRight =>
                        {
                            if (isRight)
                                Refund(orderNo);
                        });
                        _brushCardInputPswDialog.ShowDialog();
                    }
                }
                else
                {
                    // With no password configured, a confirmation prompt is the only barrier
                    // before the whole order is voided.
                    AlertDialog("确定要撤销订单？撤单后所有支付的款项将退还给客人，包括移动支付和会员支付",
                        () => Refund(orderNo));
                }
            }
        }

        /// <summary>
        /// Voids the order. One qualifying direct-channel payment sends the void through that
        /// channel's refund API. Otherwise the HmgPos payments are refunded on the terminal first,
        /// and then the server is asked to void the order. Each path marks the order with status 2
        /// in the local tables and prints a receipt.
        /// </summary>
        private void Refund(String orderNo)
        {
            mTQListPay.Clear();
            var RefundPaymethod_list = new List<RefundPay>() { };
            // A null order or a null payment list leaves both lists empty, so the method falls
            // through to the HmgPos/server branch.
            if (mOrder?.paymethod_list != null)
            {
                // Picks only the first payment that has type "支付", is flagged direct-channel, is
                // not balance payment, and has a pay_no. Because the loop breaks after one match,
                // mTQListPay ends up with at most one entry.
                foreach (var paymethod in from payMethod in mOrder.paymethod_list
                                          where payMethod.type.Equals("支付") && payMethod.direct_payment != 0 && payMethod.name != "余额支付" && payMethod.pay_no.NotEmpty()
                                          select payMethod)
                {
                    mTQListPay.Add(new RefundPay(paymethod));
                    break;
                }

                // Collects every payment entry, direct or not, for the HmgPos branch below.
                RefundPaymethod_list.AddRange(mOrder.paymethod_list
                    .Where(payMethod => payMethod.type.Equals("支付")).Select(
                        (payMethod) => new RefundPay(payMethod)));
            }

            // Re-reads the local copy so that a void already recorded locally blocks a second one,
            // whatever mOrder says.
            var onlineOrder =
                DaoManager.Get().OnlineOrderLocalDao().QueryOrderByNo(orderNo);

            if (onlineOrder != null && onlineOrder.IsRefundOrder)
            {
                ToastWaring("该订单已经退过货或撤过单了，不能再次操作", 2);
                return;
            }

            // The direct-channel route is taken only when such a payment exists and the channel
            // sign-in has succeeded. Otherwise the void goes through the server branch, even for a
            // direct-channel payment.
            if (mTQListPay?.Count > 0 && DirectPayChannelUtils.Get().GetIsSignSuccess())
            {//天阙撤单
                if (mTQListPay?.Count == 1)
                {
                    // With a single entry, amt is just that payment's price. For example, one
                    // direct payment of 25 gives amt 25, and it refunds origOrderNo, the original
                    // pay_no.
                    var amt = mTQListPay.Sum(rePay => rePay.price);
                    var _map = Map();
                    _map.Put("mno", DirectPayChannelUtils.Get().GetMno());
                    _map.Put("origOrderNo", mTQListPay[0].pay_no);
                    // refund_no is a new payment number for this channel request. refund_order_no
                    // is derived from the dialog's _orderNo, and both are kept in the pending
                    // scrap record.
                    var refund_no = GetPayNoUtile.GetPayNo();
                    var refund_order_no = GetPayNoUtile.GetRefundNo(_orderNo);
                    _map.Put("orderNo", refund_no);
                    _map.Put("amt", amt.Format());
                    string storeId = DirectPayChannelUtils.Get().storeId;
                    if (storeId.NotEmpty()) _map.Put("storeId", storeId);
                    _map.Put("refundPass", "000000");
                    _map.Put("trmIp", NetInfo.GetLocalIPAddress());
                    GetRefundResult payResult;
                    try
                    {
                        // This is a synchronous call on the calling thread. A failure is logged
                        // with the order number and amount, then rethrown as a new exception
                        // carrying the original message.
                        payResult =
                            RequesterPostUtils.PostSync<GetRefundResult>(ApiClient.TIANQUE_ORDER_REFUND, _map,
                                false);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Warn($"天阙发起退款失败，退款单号：{_orderNo}，金额：{amt}", ex);
                        throw new Exception("天阙发起退款失败:" + ex.Message);
                    }
                    // Success needs bizCode "0000", plus a tranSts that is either empty or
                    // "REFUNDSUC". For example, bizCode "0000" with tranSts "REFUNDSUC" succeeds,
                    // while bizCode "0000" with any other non-empty tranSts fails.
                    var tranSts = payResult.respData?.tranSts;
                    var isSuccessful = "0000".Equals(payResult.respData?.bizCode);
                    if ((tranSts.NotEmpty() && !tranSts.Equals("REFUNDSUC")) || !isSuccessful)
                        ToastWaring("天阙发起退款失败：" + payResult.respData?.bizMsg, 2);
                    else
                    {
                        var scrapTQList = new List<TQResult>()
                            { new TQResult { no = orderNo, refund_no = refund_no, refund_order_no = refund_order_no } };
                        // The local order is marked with status 2 and the refund number as soon as
                        // the channel confirms. This happens before the server is told, so a
                        // second attempt stops at the earlier local check.
                        DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new string[] { orderNo }, 2, refund_no);
                        // _map2 carries the fields the channel receipt formatter and
                        // GetOnlineRefundOrder read: refund_no, the original no, the time, JSON
                        // goods and payment lists, and the member if there is one.
                        var _map2 = new ParamsMap();
                        _map2.Put("refund_no", refund_no);
                        _map2.Put("no", orderNo);
                        _map2.Put("create_time", DateUtils.GetCurFormatDate() ?? "");
                        var refundGoodsList = mOrder.prolist.Select(pro => new RefundGoods { Name = pro.name, num = pro.num.Trim(5), price = pro.price.Trim(2), unit_name = pro.unit_name, bar_code = pro.bar_code }).ToList();
                        _map2.Put("refund_proList", refundGoodsList.ToJson());
                        var refundPaymethod_list = mOrder.paymethod_list.Select(method => new RefundPay { pay_no = method?.pay_no, type = method.type, refund_price = method.price, price = method.price, name = method.name }).ToList();
                        _map2.Put("refund_payList", refundPaymethod_list.ToJson());
                        if (mOrder.member != null) _map2.Put("member", JsonUtils.ToJson(mOrder.member));
                        // Records a pending scrap with content "refund_no,refund_order_no" and
                        // status 2. It is deleted only after the server accepts the scrap, so a
                        // failed scrap leaves it in the table.
                        DaoManager.Get().TqRefundOrderDao().Insert(new OffLineOrderToLocal() { no = orderNo, content = refund_no + "," + refund_order_no, status = 2 });
                        // Local mode finishes right away: it prints, updates the tables, stores a
                        // local return order and closes. The server scrap is sent without waiting
                        // for its reply.
                        if (IsLoadLocal)
                        {
                            PrintManager.Get().PrintTQrderByMap(_map2, false, true);
                            DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new string[] { orderNo }, 2);
                            GetOnlineRefundOrder(_map2);
                            HttpRequester.Post<RefundResult>(ApiClient.TQ_ORDER_SCRAP,
                                Map("scrap_list", JsonUtils.ToJson(scrapTQList)),
                                data =>
                                {
                                    if (data.IsSucceed())
                                        DaoManager.Get().TqRefundOrderDao().DeleteByNo(new string[] { orderNo });
                                });
                            ToastSuccess("撤单成功", 2);
                            IsEnabled = false;
                            PostDelay(Close, 1000);
                        }
                        else
                            HttpRequester.Post<RefundResult>(ApiClient.TQ_ORDER_SCRAP,
                                Map("scrap_list", JsonUtils.ToJson(scrapTQList)),
                                data =>
                                {
                                    if (!data.IsSucceed())
                                    {
                                        ToastWaring(data.errmsg, 2);
                                        return;
                                    }
                                    Reporter.Get().WithdrawOrder("订单撤单，订单号" + orderNo);
                                    PrintManager.Get().PrintTQrderByMap(_map2, false, true);
                                    DaoManager.Get().SaveOrderForUnusualDao()
                                        .UpdataByNo(new string[] { orderNo }, 2);
                                    DaoManager.Get().TqRefundOrderDao()
                                        .DeleteByNo(new string[] { orderNo });
                                    ToastSuccess("撤单成功", 2);
                                    IsEnabled = false;
                                    PostDelay(Close, 1000);
                                });
                    }
                }
                else
                {
                    // Runs only when mTQListPay holds more than one entry.
                    ToastWaring("暂不支持多笔移动支付的订单撤单", 2);
                }
            }
            else
            {
                //好买购撤单退款
                var hmgPaymethod_list =
                    RefundPaymethod_list.Where((pay) => pay != null && pay.name == "好买购支付").ToList();
                // Stays false when there are no HmgPos payments. The check below then lets the
                // server void go ahead. A terminal refund that already succeeded is not repeated.
                var hmgState = mHmgRefunded;
                // Refunds the terminal only once per dialog. If the server void later fails and
                // the user retries, mHmgRefunded skips a second terminal refund.
                if (!hmgState && hmgPaymethod_list is { Count: > 0 })
                {
                    // Sums only the positive HmgPos prices and refunds them against the first
                    // entry's pay_no. For example, entries of 30 and 20 refund 50 under the first
                    // pay_no.
                    var amt = hmgPaymethod_list.Where((pay) => pay.price > 0).Sum((pay) => pay.price);
                    var refundNo = hmgPaymethod_list[0].pay_no;
                    var refundAmount = amt.Format();
                    hmgState = hardware.bankpos.hmg.HmgPos.HMGRefund(refundAmount, refundNo);
                    mHmgRefunded = hmgState;
                }

                // A failed terminal refund blocks the server void, so the order is not marked
                // voided while the money is still held.
                if (hmgPaymethod_list is { Count: > 0 } && !hmgState)
                {
                    if (this.isClosed)
                        return;
                    ToastWaring("好买购退款失败,请稍后重试重试", 2);
                    return;
                }

                // The server returns the refund_no of the new refund order. That number is stored
                // against the local order and used to print the refund receipt.
                HttpRequester.Post<RefundResult>(ApiClient.ORDER_SCRAP,
                    Map("no", orderNo),
                    data =>
                    {
                        if (data.IsSucceed())
                        {
                            DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new string[]
                            {
                                orderNo
                            }, 2);
                            DaoManager
                                .Get().OnlineOrderLocalDao().UpdataByNo(
                                    new string[] { orderNo }, 2, data.refund_no);
                            ToastSuccess("撤单成功", 2);
                            Reporter.Get().WithdrawOrder("订单撤单，订单号" + orderNo);
                            PrintManager.Get()
                                .PrintOnlineOrderByNo(data.refund_no, false, true, "");
                            this.IsEnabled = false;
                            PostDelay(Close, 1000);
                        }
                        else
                        {
                            ToastWaring(data.errmsg, 2);
                        }
                    }, msg =>
                    {
                        ToastWaring(msg, 2);
                    });
            }
        }

        /// <summary>
        /// 打印
        /// </summary>
        private void Print()
        {
            // Does nothing until the details have loaded.
            if (null == mOrder)
                return;
            // One configured scale brand has its own print routine. Every other brand uses the
            // stored or formatted receipt below.
            if (GlobalSetting.Get().DeviceSetting.ScaleBrand.Equals("中科英泰"))
            {
                PrintManager.Get().PrintZkyt(mOrder, true);
            }
            else
            {
                // PrintData holds pre-formatted receipt lines as JSON, such as the lines
                // GetOnlineRefundOrder stores, and they are reprinted exactly as saved.
                if (mOrder.PrintData.NotEmpty())
                {
                    List<string[]> data = JsonUtils.FromJson<List<string[]>>(mOrder.PrintData);
                    PrintManager.Get().PrintPrintData(data, true);
                }
                else
                    PrintManager.Get().PrintOnlineOrder(mOrder, true, mIsRefundOrder);
            }
        }

        /// <summary>
        /// 将二维数组转换成string
        /// </summary>
        /// <param name="listOfArrays"></param>
        /// <returns></returns>
        private string ConvertListToString(List<string[]> listOfArrays)
        {
            // Joins each array's items with commas and the arrays with semicolons. For example,
            // [["a","b"],["c"]] becomes "a,b;c", and an empty list gives an empty string.
            IEnumerable<string> strings = listOfArrays.Select(arr => string.Join(",", arr));
            var result = string.Join(";", strings);
            return result;
        }

        /// <summary>
        /// Assigns mOrder before the null check, so a missing order leaves the handlers inert
        /// instead of keeping an older value.
        /// </summary>
        private void OnLoadDetailSuccess(OnlineOrder order)
        {
            mOrder = order;
            if (order == null)
                return;
            
            lvPayList.ItemsSource = order.paymethod_list;
            lvPayList.Items.Refresh();
            lvProList.ItemsSource = order.prolist;
            lvProList.Items.Refresh();
            tvOrderNo.Text = "订单编号：" + order.no;
            // A missing staff_no becomes an empty lookup key. When no staff matches, the raw
            // number is shown instead of a name.
            var staffNo = order.staff_no ?? "";
            var staff = ShopConfigUtils.Get().GetStaffByNo(staffNo);
            var staffName = staff != null ? staff.name : staffNo;
            tvOrderInfo.Text = "账单类型：" + _type + "    收银员：" + staffName + "    完成时间：" +
                               order.create_time;
        }

        /// <summary>
        /// Shows the order number at once, before the details load. The return and void buttons are
        /// hidden for bill types that do not allow them.
        /// </summary>
        public override void InitView()
        {
            base.InitView();
            ViewUtils.DisableListScroll(lvPayList, lvProList);
            tvOrderNo.Text = "订单编号：" + _orderNo;
            // Marks the click as handled so it does not bubble further after the dialog closes.
            crlBack.OnClickDown((sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            if (!mIsAllowRefund)
            {
                btnRefund.Visibility = Visibility.Collapsed;
                btnRevoke.Visibility = Visibility.Collapsed;
            }

            btnRevoke.Click += (sender, args) =>
            {
                this.Revoke();
            };
            btnRefund.Click += (sender, args) =>
            {
                this.Refund();
            };
            btnPrint.Click += (sender, args) =>
            {
                this.Print();
            };
            MainShotCut _mainShotCut = MainShotCut.Get();
            // Button captions include the configured shortcut, so they match the keys registered
            // in InitData.
            btnPrint.Content =
                $"打印({_mainShotCut.PrintLastOrder})";
            btnRefund.Content =
                $"退款({_mainShotCut.Refund})";
        }
        /// <summary>
        /// 插入一条天阙退货退款订单
        /// </summary>
        /// <param name="_map"></param>
        void GetOnlineRefundOrder(Map<string, string> _map)
        {
            // Builds a local return-order record that mirrors mOrder. It uses the refund number
            // from _map as its own number and the original number as relation_no. A null or empty
            // map stores nothing.
            if (_map != null && _map.Count > 0)
            {
                // The formatted ticket lines are saved as PrintData, so reprinting this return
                // order later outputs the same receipt.
                List<string[]> strings = TicketFormatV2.FormatTQRefundOrder(_map, false, hardware.printer.model.Printer.getInnerPrinter());
                Member member = null;
                if (mOrder.member != null)
                    member = mOrder.member;
                var productList = mOrder.prolist;
                List<OrderPro> list = new List<OrderPro>();
                // Quantities are negated on the copied OrderPro items. For example, a line with
                // quantity 2 is stored as -2.
                foreach (var pro in productList.Select((pro) => new OrderPro(pro)))
                {
                    pro.Num = -pro.Num;
                    list.Add(pro);
                }
                var payMethods = mOrder.paymethod_list;
                // Negates each payment price in the order's own payment list, which then becomes
                // the return order's payment list.
                foreach (var method in payMethods)
                {
                    method.price = -method.price;
                }
                OnlineOrder order = new OnlineOrder
                {
                    no = _map.Get("refund_no"),
                    type = "退货单",
                    create_time = DateUtils.SimpleFormat(),
                    price = "-" + mOrder.price,
                    original_price = "-" + mOrder.original_price,
                    staff_no = LoginWindow.staffid,
                    relation_no = _map.Get("no"),
                    pro_list = list,
                    paymethod_list = payMethods,
                    member = member,
                    remark = "",
                    shop_name = ShopConfigUtils.Get().GetShop().name,
                    PrintData = JsonUtils.ToJson(strings),
                    change_price = "0.00",
                    is_refund_order = 1,
                    direct_payment = 0
                };
                DaoManager.Get().OnlineOrderLocalDao().Insert(order);
            }
        }

        #region 窗口获取与失去焦点

        /// <summary>
        /// While this dialog is active, growl notifications appear in its own GrowlPanel.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        /// <summary>
        /// Releases the GrowlPanel as the notification host when the dialog loses focus.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }

        #endregion

    }
}
