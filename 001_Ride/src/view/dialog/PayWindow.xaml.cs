/*
 * Runs the checkout step of an order. The window collects one or more payments against the current
 * order held by OrderManager, then finalizes the order and counts down to closing. Child controls
 * (pay list, input bar, pay info, discount bar) and this window all talk through one
 * PayActionEventBus, and this window registers as its watcher. A typical path is: select a pay
 * item, confirm an amount in OnClickPay, pass it to PrePay or a pay dialog, then OnPayOnce; once
 * the order is paid up, PreFinishOrder and OnOrderFinish run. The mIsPaying flag is shared by
 * these steps and keeps a second payment from starting while one is in flight.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using HandyControl.Controls;
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.pay;
using Ride.module.runnable.task.refund;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;
using Ride.view.control.paywindow;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;

namespace Ride.view.dialog
{
    /// <summary>
    /// PayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PayWindow : BaseDialog, PayActionWatcher
    {
        /// <summary>
        /// Shared OrderManager singleton; the order, its pay list and AddPay/Clear all go through
        /// it.
        /// </summary>
        private OrderManager mOrderMng;
        /// <summary>
        /// Order being paid, taken from mOrderMng in InitData; it is mutated in place
        /// (change_price, sale_staff, pays).
        /// </summary>
        private Order mOrder;
        /// <summary>
        /// Bus joining this window and its child controls; hotkeys are registered under it as the
        /// key, so it must be unregistered on finish and on close.
        /// </summary>
        private PayActionEventBus mEventBus;
        /// <summary>
        /// Last pay item reported by OnPayItemSelected; OnClickPay does nothing while it is null.
        /// </summary>
        private PayItemModel mSelectedIPayItem;
        /// <summary>
        /// Set when a PayTask or finalization starts; cleared on failure, on a partial payment in
        /// OnPayOnce, or on finish failure.
        /// </summary>
        private bool mIsPaying = false;

        private MicroPayDialog mDialogMicroPay;
        private QueryShoppingCardDialog mDialogQueryShoppingCard;

        /// <summary>
        /// Seconds left in the post-payment countdown run by DelayClose; 10 means the window closes
        /// about ten seconds after the order finishes.
        /// </summary>
        private int timeCount = 10;
        private List<Staff> mListStaff;

        private ScanGunHelper mScanGunHelper;
        
        private MemberAndShoppingCardPay mMemberAndShoppingCardPay;

        private CashierSetting mCashierConfig;

        /// <summary>
        /// Receives a code scanned during the post-payment countdown, after this window has been
        /// closed.
        /// </summary>
        public Action<string> ActionScanCode;

        public PayWindow(System.Windows.Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Cached cashier settings; OnPayItemSelected reads the auto-erase flags from here,
            // while other methods re-read GlobalSetting.
            mCashierConfig = GlobalSetting.Get().CashierSetting;
            mOrderMng = OrderManager.Get();
            mOrder = mOrderMng.GetOrder();
            // Any change amount from an earlier visit is reset so only cash entered in this window
            // sets it.
            mOrder.change_price = 0;
            mEventBus = new PayActionEventBus();
            crlPayListBar.Subscriber(mEventBus);
            crlInputBar.Subscriber(mEventBus);
            crlPayInfoControl.Subscriber(mEventBus);
            crlDsicountBar.Subscriber(mEventBus);
            // After a discount named "打折", the rounding-off pay is recomputed for the selected
            // method, because the unpaid amount has changed.
            crlDsicountBar.ActionAfterDiscount = (s, f) =>
            {
                if (s.Equals("打折"))
                {
                    if (AutoFraction(mSelectedIPayItem?.Name))
                    {
                        mEventBus.NotifyForOrderDataChanged();
                    }
                }
            };
            mEventBus.Register(this);
            mScanGunHelper = new ScanGunHelper();
            // Scanned codes are acted on only while IsClosing is true, which is during the
            // countdown after a finished order. A scan ends that countdown by closing the window
            // and forwards the code.
            mScanGunHelper.SetListener((code, scanGun) =>
            {
                if (IsClosing)
                {
                    Close();
                    ActionScanCode?.Invoke(code);
                }
            });
            // Hotkeys are registered in InitData, before InitView, so keys work as soon as the
            // window shows.
            RegisterHotKey();
            mListStaff = ShopConfigUtils.Get().GetStaffList();
        }

        public override void InitView()
        {
            lvPayList.ItemsSource = mOrderMng.GetPays();
            // Members who are logged in go straight to balance pay ("余额支付") when that setting is
            // on, and the configured default is skipped.
            if (GlobalSetting.Get().CashierSetting.WalletPayAfterLogin && mOrder.isLogined())
            {
                crlPayListBar.SelectPayItemByName("余额支付");
            }
            else
            {
                var defPay = GlobalSetting.Get().CashierSetting.DefPay;
                if (!string.IsNullOrEmpty(defPay))
                {
                    if (defPay.Equals("刷码支付"))
                    {
                        // The scan-code default is selected 200 ms later, and only if the window
                        // is still open. Selecting it also raises a pay click (see
                        // OnPayItemSelected).
                        PostDelay(()=>{if(isClosed)return;  crlPayListBar.SelectPayItemByName(defPay); }, 200);
                    }
                    else
                    {
                        crlPayListBar.SelectPayItemByName(defPay);
                    }
                }
                else
                {
                    crlPayListBar.SelectPayItemByName("现金支付");
                }

                // If the selection already landed on cash, the input bar starts empty rather than
                // prefilled.
                if (mSelectedIPayItem != null)
                {
                    if (mSelectedIPayItem.Name.Equals("现金支付"))
                    {
                        crlInputBar.Clear();
                    }
                }
            }
            tvClose.PreviewMouseLeftButtonDown += (o, e) =>
            {
                Close();
                e.Handled = true;
            };
            crlSaleStaff.MouseLeftButtonUp += (o, e) =>
            {
                OnClickSaleStaff();
                e.Handled = true;
            };
            lvSaleStaff.ItemsSource = mListStaff;
            lvSaleStaff.SelectedIndex = 0;
            lvSaleStaff.PreviewMouseLeftButtonDown += (o, e) =>
            {
                // Maps the click to its list row. Clicks on empty space have no container and are
                // left unhandled.
                if (ItemsControl.ContainerFromElement(lvSaleStaff, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
                {
                    if (listBoxItem.DataContext is Staff staff)
                        SelectSaleStaff(staff);
                    e.Handled = true;
                }
            };
            lvPayList.PreviewMouseLeftButtonDown += (o, e) =>
            {
                if (ItemsControl.ContainerFromElement(lvPayList, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
                {
                    if (listBoxItem.DataContext is PayMethod payMethod)
                        OnClickPayMethod(payMethod);
                    e.Handled = true;
                }
            };

            tvSelectSaleStaff.Text = "导购员(" + PayShotCut.Get().SelectSaleStaff + ")";
            crlInputBar.crlKeyboard.SetOkTip("(" + PayShotCut.Get().Pay + ")");
            // Applies rounding-off for the initial selection before the first refresh, so the
            // first screen already shows it.
            AutoFraction(mSelectedIPayItem?.Name);
            RefreshUI();
            if (GlobalSetting.Get().CashierSetting.DirectPayAfterCaughtCode)
            {
                // A long input limit lets a scanned payment auth code fit in the input bar, where
                // OnClickPay detects it.
                crlInputBar.mMaxLength = 19;
            }
        }

        /// <summary>
        /// Clicking a recorded payment offers to delete it, which refunds it. The order view
        /// refreshes whether or not the refund succeeded, and a failure shows its error.
        /// </summary>
        private void OnClickPayMethod(PayMethod payMethod)
        {
            this.AlertDialog("是否删除该付款项?",
                () =>
                {
                    var refundTask = new RefundByOrderTask(mOrder, payMethod);
                    refundTask.SetDoneAction(res =>
                        {
                            if (!res.IsSucceed)
                            {
                                ToastWaring(res.ErrMsg);
                            }
                            mEventBus.NotifyForOrderDataChanged();
                        });
                    refundTask.ExecAsync();
                });
        }

        private void RegisterHotKey()
        {
            var hotKey = PayShotCut.Get();
            // Each later Put replaces any earlier binding for the same key, so fixed keys below
            // (Back, Delete, Escape) win over a configured shortcut that uses the same key.
            var actionSet = new Map<Key, Action>();
            actionSet.Put(hotKey.HangupOrder, HangUp, KeyAlreadyExistAction.REPLACE);
            actionSet.Put(hotKey.Pay, OnEnter, KeyAlreadyExistAction.REPLACE);
            actionSet.Put(hotKey.SelectSaleStaff, ShowSaleStaffListPop, KeyAlreadyExistAction.REPLACE);
            // In WPF, F10 arrives as Key.System, so the staff shortcut is bound to both when it is
            // set to F10.
            if (hotKey.SelectSaleStaff == Key.F10)
            {
                actionSet.Put(Key.System, ShowSaleStaffListPop, KeyAlreadyExistAction.REPLACE);
            }

            actionSet.Put(hotKey.WriteOff, WriteOffThis, KeyAlreadyExistAction.REPLACE);
            actionSet.Put(Key.Back, crlInputBar.BackSpace, KeyAlreadyExistAction.REPLACE);
            actionSet.Put(Key.Delete, crlInputBar.Clear, KeyAlreadyExistAction.REPLACE);
            // Escape first closes the staff popup; only when the popup is already closed does it
            // close the window.
            actionSet.Put(Key.Escape, () =>
            {
                if (Pop.IsOpen)
                    Pop.IsOpen = false;
                else
                    Close();
            }, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(mEventBus, actionSet);
        }
        
        /// <summary>
        /// The pay hotkey is context dependent: with the staff popup open it confirms the
        /// highlighted staff member, otherwise it confirms the amount in the input bar.
        /// </summary>
        private void OnEnter()
        {
            if (Pop.IsOpen)
            {
                SelectSaleStaff((Staff)lvSaleStaff.SelectedItem);
            }
            else
            {
                crlInputBar.OnClickConfirm();
            }
        }

        private void SelectSaleStaff(Staff staff)
        {
            if (staff == null)
            {
                ToastWaring("请选择导购员");
            }
            else
            {
                mOrder.sale_staff = staff;
                Pop.IsOpen = false;
                RefreshUI();
            }
        }

        /// <summary>
        /// Opens the micro-pay dialog in query mode for the full unpaid amount. A returned payment
        /// is added and handled directly by OnPayOnce, while null only refreshes the view.
        /// </summary>
        private void WriteOffThis()
        {
            var price = mOrder.getUnpaidPrice().Format();
            var dialog = new MicroPayDialog(price, mOrder, this);
            dialog.SetQueryMode(true);
            dialog.SetListener((method) =>
            {
                RunOnUiThread(() =>
                {
                    if (method != null)
                    {
                        mOrderMng.AddPay(method);
                        OnPayOnce(method);
                    }
                    else
                    {
                        RefreshUI();
                    }
                });
            });
            dialog.ShowDialog();
        }

        private void OnClickSaleStaff()
        {
            // Clicking the staff card clears an assigned assistant. Assigning one may first need a
            // permission grant through ApplyForRightDialog; the dialog is modal, so comeOn is
            // already set when it returns.
            if (mOrder.sale_staff != null)
            {
                mOrder.sale_staff = null;
                lvSaleStaff.SelectedItem = null;
                RefreshUI();
            }
            else
            {
                if (AuthManager.Get().unable("选择销售员"))
                {
                    var comeOn = false;
                    var d = new ApplyForRightDialog(this, "选择销售员");
                    d.SetListener((param) =>
                    {
                        comeOn = true;
                    });
                    d.ShowDialog();
                    if (!comeOn) return;
                }
                ShowSaleStaffListPop();
            }
        }

        /// <summary>
        /// Toggles the staff popup. On opening, it focuses the first row so arrow keys and the pay
        /// hotkey (OnEnter) can pick a staff member.
        /// </summary>
        private void ShowSaleStaffListPop()
        {
            if (Pop.IsOpen)
            {
                Pop.IsOpen = false;
            }
            else
            {
                if (mListStaff.Count == 0)
                {
                    ToastWaring("尚未设置导购员");
                }
                else
                {
                    Pop.IsOpen = true;
                    (lvSaleStaff.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem)?.Focus();
                }
            }
        }

        /// <summary>
        /// Hanging up an order stores it in HangupOrderManager and clears the current order. When
        /// payments already exist, the user must confirm first, and the close happens 100 ms after
        /// the confirmation callback.
        /// </summary>
        private void HangUp()
        {
            var exists =  mOrder.GetPayTypePayMethod();
            if (exists.Count > 0)
            {
                this.AlertDialog("已有支付款项，是否清空并挂单", () =>
                {
                    HangupOrderManager.Get().hangUp(mOrder);
                    mOrderMng.Clear();
                    PostDelay(Close, 100);
                });
            }
            else
            {
                HangupOrderManager.Get().hangUp(mOrder);
                mOrderMng.Clear();
                Close();
            }
        }

        /// <summary>
        /// Refreshes the pay list, pay info, staff label and the order shown by ViceScreenManager;
        /// each state change in this window ends here.
        /// </summary>
        private void RefreshUI()
        {
            lvPayList.Items.Refresh();
            crlPayInfoControl.RefreshUI();
            var staffNew = mOrder.sale_staff;
            tvStaffName.Text = staffNew == null ? "选择导购员" : staffNew.name;
            ViceScreenManager.Get().ShowOrder(mOrder);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            var text = e.Text;
            // Digits and "." typed anywhere in the window go to the input bar, so it does not need
            // focus.
            if (InputUtils.isDigit(text) || text.Equals("."))
            {
                crlInputBar.OnTextInput(text);
            }
        }

        /// <summary>
        /// Called after each accepted payment. If the order is now fully paid, it moves on to
        /// finalization; otherwise it reports the amount and allows the next payment.
        /// </summary>
        public void OnPayOnce(PayMethod payMethod)
        {
            RefreshUI();
            if (mOrder.isPayup())
            {
                PreFinishOrder();
            }
            else
            {
                ToastSuccess(payMethod.Name + " 收款" + payMethod.price.Format() + "元", secs: 2);
                mIsPaying = false;
            }
        }

        /// <summary>
        /// Runs FinalPayTask first, whose added pays go into the order, and only if the order is
        /// still paid up afterwards runs FinishOrderTask. Any other outcome clears mIsPaying so the
        /// cashier can retry.
        /// </summary>
        private void PreFinishOrder()
        {
            if (!mOrder.isPayup())
            {
                ToastWaring("订单未支付");
            }
            else
            {
                var finalPayTask = new FinalPayTask(mOrder);
                finalPayTask.ActionOnAddPay = (p) => { mOrderMng.AddPay(p); };
                finalPayTask.SetDoneAction((res) =>
                    {
                        RefreshUI();
                        if (res.IsSucceed)
                        {
                            if (mOrder.isPayup())
                            {
                                var finishOrderTask = new FinishOrderTask(mOrder);
                                finishOrderTask.SetDoneAction(OnOrderFinish);
                                finishOrderTask.ExecAsync();
                            }
                            else
                                mIsPaying = false;
                        }
                        else
                        {
                            ToastWaring(res.ErrMsg);
                            mIsPaying = false;
                        }
                    });
                finalPayTask.ExecAsync();
            }
        }

        /// <summary>
        /// On success, it saves the serial number, clears the manager's order, shows the paid
        /// stamp, disables input and hotkeys, and starts the countdown. The isClosed check stops UI
        /// work if the window was already closed.
        /// </summary>
        private void OnOrderFinish(TaskResult<bool> result)
        {
            RunOnUiThread(() =>
             {
                 if (!result.IsSucceed)
                 {
                     ToastWaring(result.ErrMsg);
                     mIsPaying = false;
                 }
                 else
                 {
                     ShopConfigUtils.Get().saveSerialNo(mOrder.getSerialNoInt());
                     var order = mOrder.copy();
                     mOrderMng.Clear();
                     if(isClosed)return;
                     ivPayupStamp.Visibility = Visibility.Visible;
                     crlInputBar.IsEnabled = false;
                     HotKeyManager.Get().UnRegister(mEventBus);
                     IsClosing = true;
                     DelayClose();
                 }
             });
        }

        /// <summary>
        /// Reschedules itself once per second; with timeCount at 10, it closes on the tenth tick.
        /// It stops quietly if the window was closed in the meantime.
        /// </summary>
        private void DelayClose()
        {
            PostDelay(() =>
            {
                if(isClosed)return;
                timeCount--;
                if (timeCount <= 0)
                {
                    IsClosing = false;
                    Close();
                }
                else
                {
                    DelayClose();
                }
            }, 1000);
        }

        bool IsClosing = false;

        private bool firstAutoErase = true;

        public void OnPayItemSelected(PayItemModel payItem)
        {
            mSelectedIPayItem = payItem;
            var item = payItem.Name;
            // With auto-erase limited to cash, choosing cash adds the rounding-off pay ("抹零").
            // Choosing anything else removes it, but only if it was created automatically
            // (is_auto).
            if (mCashierConfig.AutoEraseEnable && mCashierConfig.EraseOnlyCash)
            {
                if (item.Equals("现金支付"))
                {
                    if (AutoFraction(item))
                    {
                        mEventBus.NotifyForOrderDataChanged();
                    }
                }
                else
                {
                    var pay_mm = mOrder.GetPayByName("抹零");
                    if (pay_mm != null && pay_mm.is_auto)
                    {
                        mOrder.RemovePay(pay_mm);
                        mEventBus.NotifyForOrderDataChanged();
                    }
                }
            }
            // Scan-code and shopping-card payments need no typed amount, so selecting either
            // immediately raises a pay click.
            if (item.Equals("刷码支付") || item.Equals("购物卡"))
            {
                mEventBus.NotifyForOnClickPay();
            }
        }

        private void ShowMicroPayDialog()
        {
            mDialogMicroPay?.Close();
            // Any earlier dialog is closed before a new one opens for the input amount. Coupon
            // verification adds the pay and calls OnPayOnce directly, while normal payments are
            // announced through the bus.
            mDialogMicroPay = new MicroPayDialog(crlInputBar.GetPrice(), mOrder, this)
            {
                ActionVerifyCoupon = (method) =>
                {
                    RunOnUiThread(() =>
                    {
                        if (method != null)
                        {
                            mOrderMng.AddPay(method);
                            OnPayOnce(method);
                        }
                    });
                }
            };
            mDialogMicroPay.SetListener((method) =>
            {
                RunOnUiThread(() =>
                {
                    if (method != null)
                    {
                        mOrderMng.AddPay(method);
                        mEventBus.NotifyForPayOnce(method);
                    }
                    else
                    {
                        mEventBus.NotifyForOrderDataChanged();
                    }
                });
            });
            mDialogMicroPay.ShowDialog();
        }
        

        /// <summary>
        /// After the modal card dialog returns, the input bar is reset to whatever is still unpaid.
        /// </summary>
        private void PreShoppingCardPay(float price)
        {
            mMemberAndShoppingCardPay?.Close();
            mMemberAndShoppingCardPay = new MemberAndShoppingCardPay(this, mOrder,
                null, price, null, "购物卡");
            mMemberAndShoppingCardPay.SetListener((method) =>
            {
                mOrderMng.AddPay(method);
                OnPayOnce(method);
            });
            mMemberAndShoppingCardPay.ShowDialog();
            crlInputBar.tvInputPrice.Text = mOrder.getUnpaidPrice().Format();
        }
        public void OnMemberLogin(Member member)
        {
            RefreshUI();
            ToastSuccess("会员: " + member.vip_no + " 已登录");
        }

        public void OnMemberLogout(Member member)
        {
            RefreshUI();
        }
        public void OnClickHangUp()
        { 
        }
        
        /// <summary>
        /// Routes a confirmed amount. Scan-code, shopping card and balance pay without a logged-in
        /// member each open their own UI. Every other method runs a PayTask through TaskManager,
        /// with mIsPaying set until the result arrives.
        /// </summary>
        private void PrePay(PayMethod payMethod)
        {
            if (mIsPaying)
            {
                ToastWaring("正在支付中..");
            }
            else
            {
                var methodName = payMethod.Name;
                var price = payMethod.price;
                if (methodName.Equals("刷码支付"))
                {
                    ShowMicroPayDialog();
                }
                else if (methodName.Equals("购物卡"))
                {
                    PreShoppingCardPay(price);
                }
                else if (methodName.Equals("余额支付") && !mOrder.isLogined())
                {
                    crlPayInfoControl.OnClickMemberContainer();
                }
                else
                {
                    mIsPaying = true;
                    var task = new PayTask(mOrder, payMethod);
                    task.ActionOnAddPay = (p) => { mOrderMng.AddPay(p); mEventBus.NotifyForPayOnce(p); };
                    task.SetDoneAction((res) =>
                    {
                        if (res.IsSucceed)
                        {
                            var paidMethod = res.Data;
                            mOrderMng.AddPay(paidMethod);
                            mEventBus.NotifyForPayOnce(paidMethod);
                        }
                        else
                        {
                            ToastWaring(res.ErrMsg);
                            mIsPaying = false;
                        }
                    });
                    TaskManager.Get().Enqueue(task);
                }
            }
        }

        public void OnClickPay()
        {
            var input = crlInputBar.GetPrice();
            var price = DecimalUtils.Trim(input, 2);
            // An entry of zero on an order that is already paid up, while no payment is in
            // progress, means confirm: the order goes straight to finalization.
            if (price.Eq(0F) && mOrder.isPayup() && !mIsPaying)
            {
                mIsPaying = true;
                PreFinishOrder();
                return;
            }
            
            if (price <= 0)
            {
                Toast.Waring("金额有误");
                return ;
            }

            var payItemModel = mSelectedIPayItem;
            if (payItemModel == null) return;
            var methodName = payItemModel.Name;
            
            var isCashPay = methodName.Equals("现金支付");
            var isSamplePay = methodName.Equals("刷码支付");
            var needPay = mOrder.getUnpaidPrice();

            // An auth code typed or scanned into the amount field under cash or scan-code pay is
            // not an amount. The field is set to the unpaid total, and with quick scan pay on,
            // scan-code pay is selected and after 400 ms the code is handed to the open micro-pay
            // dialog.
            if ((isCashPay || isSamplePay) && Utils.IsPayAuthCode(input))
            {
                crlInputBar.SetPrice(needPay.Format());
                if (GlobalSetting.Get()
                    .CashierSetting
                    .DirectPayAfterCaughtCode)
                {
                    LogHelper.Info("收银界面快速扫码支付");
                    PostDelay(() =>
                    {
                        if(isClosed)return;
                        if (mDialogMicroPay != null && mDialogMicroPay.IsVisible)
                        {
                            mDialogMicroPay?.OnGetCode(input);
                        }
                    }, 400);
                    crlPayListBar.SelectPayItemByName("刷码支付");
                }
                else
                {
                    ToastWaring("未开启收银界面快捷扫码收款");
                }
                return;
            }

            if (isCashPay)
            {
                var realPrice = needPay;
                var change = price - realPrice;
                // For cash, any excess is change. For example, unpaid 37.5 and input 50 give
                // change 12.5, which is stored on the order, and price becomes 37.5. Input 200 on
                // 50 unpaid gives change 150, which is rejected.
                if (change > 0)
                {
                    if (change > 100)
                    {
                        Toast.Waring("找零金额不能大于100");
                        crlInputBar.Clear();
                        return;
                    }
                    price -= mOrder.change_price = change;
                }
            }
            else
            {
                mOrder.change_price = 0;
            }
            // A negative remainder means non-cash overpayment. For example, unpaid 20 and card
            // input 30 give remain -10, which is refused unless the input looks like an auth code.
            var remain = new decimal(needPay - price);
            if (remain < 0)
            {
                if (!Utils.IsPayAuthCode(input))
                {
                    ToastWaring("支付金额不能大于待付金额");
                    return;
                }
            }
            // The PayMethod carries the applied amount and also the entered amount trimmed to two
            // decimals; these differ when cash change was taken.
            var payMethod = new PayMethod(methodName, price, DecimalUtils.Trim(input, 2));
            PrePay(payMethod);
        }

        public void OnOrderDataChanged()
        {
            RefreshUI();
        }

        public void OnInputPriceChanged(string payMethod, string value)
        {
        }

        /// <summary>
        /// Teardown: releases hotkeys and bus subscribers and removes the order's discount. It also
        /// shows the order's real total on the LED display when an LED port is configured.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            HotKeyManager.Get().UnRegister(mEventBus);
            mEventBus.Clear();
            mOrder.RemoveDiscount();
            abcp.QtUtils.Get().cancelFacePay();
            abcp.QtUtils.Get().ShowProMenu(mOrder);

            if (!TextUtils.isEmpty(GlobalSetting.Get().DeviceSetting.LedPort))
            {
                hardware.led.LedUtils.Get().Show(mOrder.getRealPrice().Format(), hardware.led.ShowType.Total, null, null);
            }
            base.OnClosed(e);
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // HandyControl growl messages go to this window's GrowlPanel only while it is the
            // active window.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Every key press is dispatched to the action set registered under mEventBus in
            // RegisterHotKey.
            HotKeyManager.Get().Handle(mEventBus, e, true);
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing with pay-type payments recorded is cancelled and the user is asked to refund
            // them all. When the refund task completes, Close is called again. The rounding-off
            // pay is removed in any case.
            var pays = mOrder.GetPayTypePayMethod();
            if (pays.Count > 0)
            {
                e.Cancel = true;

                Reporter.Get().cancelPay(mOrder.getTotalPrice());

                this.AlertDialog("已有支付款项，是否清空并返回", () =>
                 {
                     TaskManager.Get().Enqueue(new RefundByOrderTask(mOrder, pays.ToArray()), (result) =>
                     {
                         Close();
                     });
                 });
            }
            mOrderMng.RemovePayByName("抹零");
        }

        /// <summary>
        /// Click handler for a Grid whose DataContext is a Staff, which selects that staff member
        /// the same way the list's mouse handler does.
        /// </summary>
        private void OnSaleStaffItemClick(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                var dataContext = grid.DataContext;
                if (dataContext is Staff staff)
                {
                    SelectSaleStaff(staff);
                }
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Typed text is treated as scanner input only during the post-payment countdown.
            if (IsClosing)
            {
                mScanGunHelper.Analysis(e);
            }
        }

        /// <summary>
        /// PayBsProxy.AutoErase decides and applies rounding-off for the given method and returns
        /// whether it did. The success toast with the erased amount appears only the first time in
        /// this window's life.
        /// </summary>
        bool AutoFraction(String payMethod = "")
        {
            bool autoFraction = PayBsProxy.AutoErase(mOrder, payMethod);
            if (autoFraction)
            {
                if (firstAutoErase)
                {
                    var obj = mOrder.GetPayByName("抹零");
                    if (obj != null)
                    {
                        ToastSuccess("已自动抹零" + obj.price.Format());
                    }
                    firstAutoErase = false;
                    
                }
            }
            return autoFraction;
        }

    }
}
