/*
 * Re-reads member data when the login state changes, and handles the results of three kinds of
 * refund request for the touch-screen main window. On login, the member is queried again through
 * the task queue and the cart view is redrawn on the UI thread; on logout the view is only
 * redrawn. The refund callbacks share a RefundScope, which holds the owning window, whether cash
 * was involved and cached reset delegates. Each callback returns early if the window has closed,
 * then releases mLock. On success it reports, prints, optionally opens the cash box, sets the
 * order type back to 销售 and restores the normal checkout look. TqRefundCallback reaches the scope
 * and product map through its parent OrderRefundCallback.
 */
using Ride.hardware;
using Ride.hardware.printer;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.net.result;
using Ride.net.websocket;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using System;
using System.Windows;
using System.Windows.Media;

namespace Ride.view.window
{
    /// <summary>
    /// TouchScreenMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TouchScreenMainWindowDialog :
        BaseWindow,
        WebSocketWatcher,
        hardware.scale.ScaleWeighListener,
        KeyboardEventListener
    {
        /// <summary>
        /// 会员登录/取消登录监听，重新查询会员信息后对整个购物车视图的数据进行刷新
        /// </summary>
        private void OnMemberLoginChanged(object sender, EventArgs args)
        {
            // With no logged-in member there is nothing to query, so the cart and member view are
            // only redrawn.
            if (!mOrder.isLogined())
            {
                RunOnUiThread(() => MemberLoginRefreshUI());
                return;
            }
            RunOnUiThread(() =>
            {
                // The query goes through TaskManager's queue; the card number is read from
                // mOrder.member when the task is created, not when it runs.
                TaskManager.Get().Enqueue
                (
                    new QueryMemberTask(mOrder.member.getCardNo()),
                    (TaskResult<Member> result) =>
                    {
                        // The window may have closed while the query was pending; its controls are
                        // then left alone.
                        if (isClosed)
                            return;

                        // A failed query keeps the member data and view as they were.
                        if (!result.IsSucceed)
                            return;

                        // Replaces the order's member with the freshly queried one (second
                        // argument false) before redrawing, so prices and member info match the
                        // new data.
                        mOrder.loginMember(result.Data, false);
                        MemberLoginRefreshUI();
                    }
                );
            });
        }

        /// <summary>
        /// State shared by the refund callbacks: owner is the window they act on, hasCash decides
        /// whether the cash box opens, and the two Action fields cache reset delegates once they
        /// are first created.
        /// </summary>
        private sealed class RefundScope
        {
            public TouchScreenMainWindowDialog owner;
            public bool hasCash;
            public System.Action resetAction;
            public System.Action resetUnlockAction;

            /// <summary>
            /// Leaves refund mode by hiding the indicator, restoring white text and the 结算 label,
            /// emptying the order manager and MOrderPros, then redrawing the cart and member area;
            /// mLock is not touched here.
            /// </summary>
            internal void ResetRefundMode()
            {
                owner.ivRefundMode.Visibility = Visibility.Collapsed;
                owner.tbTotalPrice.Foreground = Brushes.White;
                owner.tbFunction.Foreground = Brushes.White;
                owner.tbFunction.Text = "结算";
                owner.mOrderMng.Clear();
                owner.MOrderPros.Clear();
                owner.RefreshUi();
                owner.MemberLoginRefreshUI();
            }

            internal void ShowWarningIfOpen(string msg)
            {
                if (owner.isClosed)
                    return;
                owner.mLock = false;
                owner.ToastWaring(msg);
            }

            /// <summary>
            /// Same reset as ResetRefundMode, but it also clears mLock before the order is emptied.
            /// </summary>
            internal void ResetRefundModeAndUnlock()
            {
                owner.ivRefundMode.Visibility = Visibility.Collapsed;
                owner.tbTotalPrice.Foreground = Brushes.White;
                owner.tbFunction.Foreground = Brushes.White;
                owner.tbFunction.Text = "结算";
                owner.mLock = false;
                owner.mOrderMng.Clear();
                owner.MOrderPros.Clear();
                owner.RefreshUi();
                owner.MemberLoginRefreshUI();
            }

            /// <summary>
            /// Unlike ShowWarningIfOpen, the lock is released even when the window has already
            /// closed; only the toast is skipped.
            /// </summary>
            internal void UnlockAndShowWarning(string msg)
            {
                owner.mLock = false;
                if (owner.isClosed)
                    return;
                owner.ToastWaring(msg);
            }
        }

        private sealed class ProductReturnCallback
        {
            public Map<string, string> map;
            public TouchScreenMainWindowDialog.RefundScope scope;
            public ProductReturnCallback()
            {
            }

            /// <summary>
            /// Result handler for a plain product return, which has no original order number to
            /// update locally.
            /// </summary>
            internal void OnRefundResult(RefundResult data)
            {
                if (scope.owner.isClosed)
                    return;
                scope.owner.mLock = false;
                if (data.IsSucceed())
                {
                    string refundNo = data.refund_no;
                    // Takes the refund number from refund_no and falls back to result.no; if both
                    // are empty, the report and print get a null number.
                    if (string.IsNullOrEmpty(refundNo))
                        refundNo = data.result?.no;
                    // The report text joins the refund number with the map's prolist entry.
                    Reporter.Get().put("商品退货", "退货单号：" + refundNo + "，" + map.Get("prolist"));
                    PrintManager.Get().PrintOnlineOrderByNo(refundNo, false, true, "");
                    if (scope.hasCash)
                        CashBoxUtils.OpenCashBox();
                    scope.owner.ToastSuccess("退货退款成功");
                    scope.owner.mOrderMng.GetOrder().type = "销售";
                    // The ?? assignment creates the ResetRefundMode delegate on first success and
                    // reuses it afterwards.
                    scope.owner.RunOnUiThread(scope.resetAction ?? (scope.resetAction = scope.ResetRefundMode));
                }
                else
                {
                    scope.owner.mLock = false;
                    scope.owner.ToastWaring(data.getErrMsg());
                }
            }
        }

        private sealed class OrderRefundCallback
        {
            public Map<string, string> map;
            public TouchScreenMainWindowDialog.RefundScope scope;
            public OrderRefundCallback()
            {
            }

            /// <summary>
            /// Result handler for refunding a whole existing order, which also updates local
            /// records of the original order.
            /// </summary>
            internal void OnRefundResult(RefundResult data)
            {
                if (scope.owner.isClosed)
                    return;
                scope.owner.mLock = false;
                if (data.IsSucceed())
                {
                    string refundNo = data.refund_no;
                    if (string.IsNullOrEmpty(refundNo))
                        refundNo = data.result?.no;
                    // Marks the original order number with status 1 in the unusual-order table,
                    // and the online order table also records the refund number.
                    DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new string[]
                    {
            scope.owner.mOrder?.getNo()
                    }, 1);
                    DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new string[]
                    {
            scope.owner.mOrder?.getNo()}, 1, refundNo);
                    Reporter.Get().put("退货退款", string.Concat(new string[]
                    {
            "退货单号：",
            refundNo,
            "，原订单号：",
            scope.owner.mOrder?.getNo(),
            "，",
            map.Get("prolist")
                    }));
                    // The original order's remark is passed on so it appears on the refund
                    // receipt.
                    PrintManager.Get().PrintOnlineOrderByNo(refundNo, false, true, scope.owner.mOrder.remark);
                    if (scope.hasCash)
                        CashBoxUtils.OpenCashBox();
                    scope.owner.ToastSuccess("退货退款成功");
                    scope.owner.mOrderMng.GetOrder().type = "销售";
                    // Uses the unlocking reset and caches it in resetUnlockAction, separate from
                    // resetAction.
                    scope.owner.RunOnUiThread(scope.resetUnlockAction ?? (scope.resetUnlockAction = scope.ResetRefundModeAndUnlock));
                }
                else
                {
                    scope.owner.mLock = false;
                    scope.owner.ToastWaring(data.getErrMsg());
                }
            }
        }

        private sealed class TqRefundCallback
        {
            public string refundNo;
            public TouchScreenMainWindowDialog.OrderRefundCallback parent;
            public TqRefundCallback()
            {
            }

            /// <summary>
            /// Result handler for a TQ refund: it prints from the parent's map and deletes the
            /// pending TQ refund record stored under refundNo.
            /// </summary>
            internal void OnRefundResult(RefundResult data)
            {
                if (parent.scope.owner.isClosed)
                    return;
                parent.scope.owner.mLock = false;
                if (data.IsSucceed())
                {
                    PrintManager.Get().PrintTQrderByMap(parent.map, false, true);
                    DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new string[]
                    {
                parent.scope.owner.mOrder.getNo()
                    }, 1);
                    DaoManager.Get().TqRefundOrderDao().DeleteByNo(new string[]
                    {
                refundNo
                    });
                    if (parent.scope.hasCash)
                        CashBoxUtils.OpenCashBox();
                    parent.scope.owner.ToastSuccess("退货退款成功");
                    parent.scope.owner.mOrderMng.GetOrder().type = "销售";
                    // Passes ResetRefundMode directly instead of going through the cached
                    // resetAction field.
                    parent.scope.owner.RunOnUiThread(parent.scope.ResetRefundMode);
                }
                else
                {
                    // Failure adds a retry hint in front of the server's error message; the order
                    // stays in refund mode.
                    parent.scope.owner.ToastWaring("退款失败,请稍后重试：" + data.getErrMsg());
                }
            }
        }
    }
}
