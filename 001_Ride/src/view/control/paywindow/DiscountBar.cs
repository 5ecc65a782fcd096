/*
 * Offers three whole-order adjustments on the pay window: a discount, erasing small change from
 * the unpaid amount, and applying a coupon. Each one can be opened by clicking its control or by a
 * shortcut key read from PayShotCut. The constructor loads the shortcut settings and the current
 * order, then wires the clicks and labels. Subscriber must run before any dialog is confirmed,
 * because every confirm callback reports through mEventBus. Subscriber also registers the same
 * three actions as hotkeys on that bus.
 */
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.util;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ride.view.control.paywindow
{
    /// <summary>
    /// DiscountBar.xaml 的交互逻辑
    /// </summary>
    public partial class DiscountBar
    {
        public DiscountBar()
        {
            InitializeComponent();
            // InitView reads mShotCut for the labels, so InitData has to run first.
            InitData();
            InitView();
        }

        #region 支付界面，系统共享数据
        /// <summary>
        /// Assigned only in Subscriber. The confirm callbacks use it without a null check.
        /// </summary>
        private PayActionEventBus mEventBus;
        /// <summary>
        /// Captured once at construction and used by the erase and coupon paths. The discount path
        /// fetches the order again from OrderManager.
        /// </summary>
        private Order mOrder;
        PayShotCut mShotCut;
        #endregion

        private void InitData()
        {
            mShotCut = PayShotCut.Get();
            mOrder = OrderManager.Get().GetOrder();
        }

        private void InitView()
        {
            crlDiscount.MouseLeftButtonDown += (o, e) => ShowDiscountDialog();
            crlErase.MouseLeftButtonDown += (o, e) => ShowEraseDialog();
            crlCoupon.MouseLeftButtonDown += (o, e) => ShowInputCouponCodeDialog();

            tvDiscount.Text = $"折扣({mShotCut.Discount})";
            tvErase.Text = $"抹零({mShotCut.Erase})";
            tvCoupon.Text = $"优惠券({mShotCut.Coupon})";
        }

        //抹零对话框
        private void ShowEraseDialog()
        {
            if (AuthManager.Get().unable("抹零"))
            {
                //权限验证
                Toast.WaringGlobal("该员工没有抹零权限");
                return;
            }

            float limit = mOrder.getUnpaidPrice();
            // Keeps at least 0.01 unpaid. For example, an unpaid 12.50 allows at most 12.49, and
            // an unpaid 0.01 or less makes max ≤ 0, so erasing is refused.
            float max = limit - 0.01f;//最大可输入的值为 limit - 0.01

            if (max <= 0)
            {
                Toast.Waring("当前订单已不能抹零");
                return;
            }

            InputNumDialog dialog = new InputNumDialog(Window.GetWindow(this));
            dialog.SetLimit(max);
            dialog.tvHint.Text = "最高可抹零" + DecimalUtils.Format(max) + "元";
            dialog.SetAction(s =>
            {
                var erase = DecimalUtils.Trim(s);
                // Checks again against the full unpaid amount, on top of the SetLimit(max) given
                // to the dialog.
                if (erase >= limit)
                {
                    Toast.Waring("超出抹零限制");//可能性较小，预防性
                    return false;
                }
                mOrder.fraction(erase, false, false);
                // Listeners such as the price bar recompute from the changed order.
                mEventBus.NotifyForOrderDataChanged();
                return true;
            });
            dialog.ShowDialog();
        }

        //折扣对话框
        private void ShowDiscountDialog()
        {
            if (AuthManager.Get().unable("打折"))
            {
                //权限验证
                Toast.WaringGlobal("该员工没有打折权限");
                return;
            }

            Order curOrder = OrderManager.Get().GetOrder();
            InputDiscountDialog dialog = new InputDiscountDialog(curOrder, Window.GetWindow(this))
            {
                ActionConfirm = rate =>
                {
                    // The rate is trimmed to three decimals once, so the order, the Reporter and
                    // ActionAfterDiscount all receive the same value.
                    var rates = DecimalUtils.Trim(rate, 3);
                    curOrder.discount(rates, false, "整单打折");
                    Reporter.Get().discountForOrder(rates);
                    mEventBus.NotifyForOrderDataChanged();
                    ActionAfterDiscount?.Invoke("打折", rates);
                }
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// May be null. It is invoked only after a confirmed discount, with the label "打折" and the
        /// trimmed rate.
        /// </summary>
        public Action<string, float> ActionAfterDiscount;//折扣之后的事件

        public void Subscriber(PayActionEventBus eventBus)
        {
            mEventBus = eventBus;
            // Each key maps to the same method its click handler calls, so a key and a click
            // behave identically.
            Map<Key, Action> listMap = new Map<Key, Action>();
            listMap.Put(mShotCut.Discount, ShowDiscountDialog);
            listMap.Put(mShotCut.Erase, ShowEraseDialog);
            listMap.Put(mShotCut.Coupon, ShowInputCouponCodeDialog);
            HotKeyManager.Get().Register(eventBus, listMap);
        }

        private void ShowInputCouponCodeDialog()
        {
            QueryCouponDialog queryDialog = new QueryCouponDialog(OrderManager.Get().GetOrder(), Window.GetWindow(this))
            {
                ActionOk = coupon =>
                {
                    string cardNo = coupon.card_no;
                    // A coupon whose card_no matches a coupon payment already in the order is
                    // rejected with a toast, and nothing is added.
                    foreach (var pay in mOrder.pay_list)
                    {
                        if (pay.is_coupon && pay.card_no.Equals(cardNo))
                        {
                            Toast.Waring("不能使用相同优惠券：" + pay.name);
                            return;
                        }
                    }
                    OrderManager.Get().AddPay(coupon);
                    // The coupon is first added as a payment, then announced as a single payment
                    // so watchers can recompute the limits.
                    mEventBus.NotifyForPayOnce(coupon);
                }
            };
            queryDialog.ShowDialog();
        }
    }
}
