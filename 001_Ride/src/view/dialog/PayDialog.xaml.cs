using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ride.@global;
using Ride.abcp;
using Ride.hardware;
using Ride.hardware.bankpos.hmg;
using Ride.hardware.led;
using Ride.hardware.printer;
using Ride.hardware.scangun;
using Ride.module.database.dbhelper;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.pay;
using Ride.module.runnable.task.refund;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.module.shoppingcard;
using Ride.net;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog.InputDialog;
using Ride.view.window;
using RestSharp;
using Growl = HandyControl.Controls.Growl;
using Logger = Ride.util.Logger;

namespace Ride.view.dialog
{
    /**
     * 收银页面
     */
    public partial class PayDialog : BaseDialog, INotifyPropertyChanged, KeyboardEventListener
    {
        public PayDialog(Window owner, bool b = false, string autoCode = null, bool isCashPay = false) : base(owner)
        {
            isShoppingAutoPay = b;
            AutoCode = autoCode;
            isShoppingCashPay = isCashPay;
            InitializeComponent();
        }

        private string AutoCode { get; set; }

        /**
         * 是否首次打开
         */
        public bool isfristerloading { get; set; } = true;

        public int mMaxLength { get; set; } = 10;

        private bool mResetInput;
        private KeyboardEventListener mListener;
        private string mInputTxt = "";
        private DeviceSetting mSetting;
        private bool mIsPaying;
        private MicroPayDialog mDialogMicroPay;
        private MemberAndShoppingCardPay mMemberAndShoppingCardPay;
        private QzMemberPayDialog mQzMemberPayDialog;

        private QueryShoppingCardDialog mDialogQueryShoppingCard;

        //导购员列表
        private List<Staff> mListStaff;

        /**
         * 扫描枪辅助类
         */
        private ScanGunHelper mScanGunHelper;

        public Action<string> ActionScanCode;

        public Action<List<string>> mFinishOrder;
        public Action<string> MAction;

        public bool isShoppingAutoPay { get; set; } = false;

        public bool isShoppingCashPay { get; set; } = false;

        public string UITotalPrice//总价
        {
            get => totalPrice;
            set
            {
                totalPrice = value;
                OnPropertyChanged("UITotalPrice");
            }
        }

        public string UIPayedPrice
        {
            get => paidPrice;
            set
            {
                paidPrice = value;
                OnPropertyChanged("UIPayedPrice");
            }
        }

        public string UIUnPayPrice
        {
            get => unpaidPrice;
            set
            {
                unpaidPrice = value;
                OnPropertyChanged("UIUnPayPrice");
            }
        }

        public string UIChangePrice
        {
            get => changePrice;
            set
            {
                changePrice = value;
                OnPropertyChanged("UIChangePrice");
            }
        }

        public bool OrderFinishIsPrintReceive
        {
            get => mSetting.OrderFinishIsPrintReceive;
            set
            {
                mSetting.OrderFinishIsPrintReceive = value;
                OnPropertyChanged("OrderFinishIsPrintReceive");
            }
        }


        private string totalPrice;
        private string paidPrice;
        private string unpaidPrice;
        private string changePrice;

        private Order mOrder;
        private OrderManager mOrderMng;
        public DiyPayChannel mDiyPayChannel = null;
        private PayItemModel mCurPayItem;
        private float mLimit = 0f;

        private CashierSetting mCashierConfig;
        private bool IsShowDiscountCoupon;
        private bool NewPayDialog; //新支付页面开关
        private bool IsAutoFillSum; //金额是否预填充
        private bool IsTouchModel; //是否触控模式
        private bool IsVoiceBroadcast; //是否开启语音播报
        private bool PracticeMode; //是否练习模式
        private bool IsRefundOrder; //是否退单
        private bool BankAndCustomIsDirectPay;//银行卡、自由金额点击支付按钮
        private bool IsShouQianBaShop;

        private List<string> methodList;
        private List<DiyPayChannel> mListMoreMobilePayItemList;

        private bool IsClosing;
        private List<PayItemModel> mListPayItem;
        private bool IsCloseFinalDialog = false;
        private bool _eraseChange = false;
        private int timeCount = 30;
        private int changePriceCount = 1;
        private bool firstAutoErase = true;
        private bool mLock = false;

        private decimal MemberRemnantStrategyToTopUp = 0;

        private decimal MemberRemnantStrategy
        {
            get => mMemberRemnantStrategy;
            set => mMemberRemnantStrategy = value;
        }

        private decimal mMemberRemnantStrategy = 0;

        protected override void InitData()
        {
            this.ShowChangePriceStyle();
            this.IsShouQianBaShop = ShopConfigUtils.Get().IsShouQianBaShop();

            mOrderMng = OrderManager.Get();
            mOrder = mOrderMng.GetOrder();
            IsRefundOrder = mOrder.IsRefundOrder();
            IsCloseFinalDialog = GlobalSetting.Get().CashierSetting.IsCloseFinalDialog;
            mSetting = GlobalSetting.Get().DeviceSetting;
            mCashierConfig = GlobalSetting.Get().CashierSetting;
            PracticeMode = GlobalSetting.Get().CommonSetting.PracticeMode;
            BankAndCustomIsDirectPay = GlobalSetting.Get().CashierSetting.BankAndCustomIsDirectPay;
            mListPayItem = BsDataProvider.GetPayItemList();
            NewPayDialog = GlobalSetting.Get().CashierSetting.NewSimplePayWindow;
            IsShowDiscountCoupon = GlobalSetting.Get().CashierSetting.IsShowDiscountCoupon;
            IsAutoFillSum = GlobalSetting.Get().CashierSetting.IsAutoFillSum;
            IsTouchModel = LoginWindow.IsTouchModel;
            mListStaff = ShopConfigUtils.Get().GetStaffList();
            IsVoiceBroadcast = GlobalSetting.Get().CashierSetting.IsVoiceBroadcast;
            methodList = ShopConfigUtils.Get().GetShopConfig().pay_method_list;
            if (!methodList.Contains("会员挂账")) methodList.Add("会员挂账");
            if (LoginWindow.IsTouchModel && !methodList.Contains("银行卡")) methodList.Add("银行卡");

            var isTQPay = LocalData.Get("IS_TQ_PAY", "").Equals("true");
            if (isTQPay && LoginWindow.IsTouchModel && DirectPayChannelUtils.Get().GetIsSignSuccess())
            {
                if (!ShopConfigUtils.Get().GetShopConfig().pay_method_list.Contains("天阙直连支付"))
                    ShopConfigUtils.Get().GetShopConfig().pay_method_list.Add("天阙直连支付");
            }

            mListMoreMobilePayItemList = ShopConfigUtils.Get().GetShopConfig().diy_pay_channel;

            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空");
            MemberRemnantStrategy =
                new decimal(DecimalUtils.Trim(ShopConfigUtils.Get().MemberRemnantStrategy(), 2));

            mScanGunHelper = new ScanGunHelper();
            mScanGunHelper.SetInterval(60000);
            mScanGunHelper.SetListener(new Action<string, bool>((code, scanGun) => { }));

            this.RegisterHotKey();
        }

        public override void InitView()
        {
            if (IsTouchModel) //触控模式修改宽度
            {
                Width = 750;
                ggKeyBoard.Visibility =
                    WriteOff.Visibility =
                        Discount.Visibility =
                            ClickMorePay.Visibility = ClickSelfDefinedPay.Visibility =
                                Matcha.Visibility = Coupon.Visibility = Visibility.Visible;
            }
            else
            {
                Width = 550;
                IsPrintReceive.Visibility = Visibility.Visible;
            }

            if (PracticeMode)
            {
                tbBrushCodePay.Foreground = Brushes.Red;
                tbBrushCodePay.TextDecorations = TextDecorations.Strikethrough;
            }

            lvSaleStaff.ItemsSource = mListStaff;

            lvSaleStaff.SelectedIndex = 0;
            lvSaleStaff.PreviewMouseLeftButtonUp += (o, e) =>
            {
                var item = ItemsControl.ContainerFromElement(lvSaleStaff, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;

                var payItem = item.DataContext as Staff;
                if (payItem != null)
                {
                    SelectSaleStaff(payItem);
                }
                e.Handled = true;
            };
            if (!IsRefundOrder) lvPayList.ItemsSource = mOrderMng.CheckPays();

            //绑定热键
            var hotkeyMap = new Map<Key, Action>();
            foreach (var item in mListPayItem)
            {
                if (NewPayDialog)
                {
                    hotkeyMap.Put(item.HotKey, () => GoToPay(item), KeyAlreadyExistAction.REPLACE);
                }
                else
                {
                    hotkeyMap.Put(item.HotKey, () => SelectPayItem(item), KeyAlreadyExistAction.REPLACE);
                }
            }

            if (methodList.Count > 1) //自由金额1
            {
                hotkeyMap.Put(PayShotCut.Get().MorePay, () =>
                {
                    MorePayItemDialog tDialog = new MorePayItemDialog(Window.GetWindow(this), methodList[0]);
                    if (NewPayDialog)
                    {
                        tDialog.ActionSelected += GoToPay;
                    }
                    else
                    {
                        tDialog.ActionSelected += SelectPayItem;
                    }

                    tDialog.ShowDialog();
                }, KeyAlreadyExistAction.REPLACE);
                //自由金额2
                if (NewPayDialog)
                {
                    hotkeyMap.Put(PayShotCut.Get().CustomPay2, () => GoToPay(GetPayItemByName(methodList[1])),
                        KeyAlreadyExistAction.REPLACE);
                }
                else
                {
                    hotkeyMap.Put(PayShotCut.Get().CustomPay2,
                        () => SelectPayItem(GetPayItemByName(methodList[1])),
                        KeyAlreadyExistAction.REPLACE);
                }
            }


            if (mListMoreMobilePayItemList.Count > 0)
            {
                //更多小额支付方式
                hotkeyMap.Put(PayShotCut.Get().MoreMicroPay, () =>
                {
                    DiyPayChannelDialog mDialogDiyPayChannel = new DiyPayChannelDialog(Window.GetWindow(this), "");

                    if (NewPayDialog)
                    {
                        mDialogDiyPayChannel.ActionSelected += (p, m) =>
                        {
                            mDiyPayChannel = m;
                            GoToPay(p);
                        };
                    }
                    else
                    {
                        mDialogDiyPayChannel.ActionSelected += (p, m) =>
                        {
                            mDiyPayChannel = m;
                            SelectPayItem(p);
                        };
                    }

                    mDialogDiyPayChannel.ShowDialog();
                }, KeyAlreadyExistAction.REPLACE);
            }


            tbIsBrushCodePay.Visibility = GlobalSetting.Get().CashierSetting.DirectPayAfterCaughtCode
                ? Visibility.Visible
                : Visibility.Collapsed;

            var priceMsg = PayShotCut.Get();
            hotkeyMap.Put(priceMsg.Discount, ShowDiscountDialog, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.Erase, ShowEraseDialog, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.Coupon, ShowInputCouponCodeDialog,
                KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.Bargain, SetOrderBargain, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.SaveChangePrice, SetMemberSaveChangPrice, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.bkPrintReceipt, IsPrintReceipt, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.bkAddVipPay, AddMemberPay, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.MTCoupon, MtCoupon, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.DYCoupon, DyCoupon, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.bkQZMemberPay, QzMemberPay, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.bkQZSwipCardPay, QzSwipCardPay, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(priceMsg.SelectedScales,
                SelectedScales,
                KeyAlreadyExistAction.REPLACE);

            hotkeyMap.Put(MainShotCut.Get().ShortcutKeyTable, ShowShortcutKeyTable, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, hotkeyMap);
            this.cbMemberSaveChangePrice.Click += (sender, args) =>
            {
                this.SetUiChangePrice(DecimalUtils.Trim(mInputTxt, 2) - mOrder.getUnpaidPrice());
                args.Handled = true;
            };
            //一些点击事件
            ViewOnClick.OnClickDown(WriteOff, (sender, e) =>
            {
                WriteOffThis();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(tbSelectedSales, (sender, e) =>
            {
                SelectedScales();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(ClickClose, (sender, e) =>
            {
                this.Close();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(loginMember, (sender, e) =>
            {
                LoginMemberContainer();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(Discount, (sender, e) =>
            {
                ShowDiscountDialog();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(Matcha, (sender, e) =>
            {
                ShowEraseDialog();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(Coupon, (sender, e) =>
            {
                ShowInputCouponCodeDialog();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(tbBargain, (sender, e) =>
            {
                SetOrderBargain();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(tbAddVipPayV1, (sender, e) =>
            {
                AddMemberPay();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(tbMeiTuanCoupon, (sender, e) =>
            {
                MtCoupon();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(tbDouYinCoupon, (sender, e) =>
            {
                DyCoupon();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(tbAddVipPayV2, (sender, e) =>
            {
                AddMemberPay();
                e.Handled = true;
            });
            BindViewPayEvent(ClickBrushCodePay, "刷码支付");
            BindViewPayEvent(ClickCashPay, "现金支付");
            BindViewPayEvent(ClickBonusPay, "积分支付");
            BindViewPayEvent(ClickMemberPay, "余额支付");
            BindViewPayEvent(ClickShoppingCardPay, "购物卡");
            BindViewPayEvent(ClickQZSwipCard, "企智刷卡");
            BindViewPayEvent(ClickQZMemberPay, "企智刷码");
            if (methodList.Count > 0)
            {
                SelfDefinedPayName.Text = methodList[0];
                BindViewPayEvent(ClickSelfDefinedPay, methodList[0]);
                if (methodList.Count > 1)
                {
                    ViewOnClick.OnClickDown(ClickMorePay, (sender, args) =>
                    {
                        var tDialog = new MorePayItemDialog(Window.GetWindow(this), methodList[0]);
                        if (NewPayDialog)
                        {
                            tDialog.ActionSelected += GoToPay;
                        }
                        else
                        {
                            tDialog.ActionSelected += SelectPayItem;
                        }

                        tDialog.ShowDialog();
                        args.Handled = true;
                    });
                }
            }

            var payConfig = PayShotCut.Get();

            String cashPayHotKey = payConfig.CashPay.ToString();

            if (payConfig.CashPay == Key.Subtract)
            {
                cashPayHotKey = "-";
            }

            CashPay.Text = cashPayHotKey ?? "";
            BonusPay.Text = $"{payConfig.PaymentCodePay}";
            BrushCodePay.Text = $"{payConfig.MicroPay}";
            MemberPay.Text = $"{payConfig.WalletPay}";
            tbQzSwipCartPayHint.Text = $"{payConfig.bkQZSwipCardPay}";
            tbQzMemberPayHint.Text = $"{payConfig.bkQZMemberPay}";

            ShoppingCardPay.Text = $"{payConfig.ShoppingCardPay}";
            SelfDefinedPay.Text = $"{payConfig.CustomPay1}";
            MorePay.Text = $"{payConfig.MorePay}";
            Discount.Text = "折扣(" + $"{payConfig.Discount}" + ")";
            Matcha.Text = "抹零(" + $"{payConfig.Erase}" + ")";
            Coupon.Text = "优惠券(" + $"{payConfig.Coupon}" + ")";
            tbBargain.Text = "议价(" + $"{payConfig.Bargain}" + ")";
            WriteOff.Text = $"手动核销查单({payConfig.WriteOff})";
            login.Text = "登录会员" + MainShotCut.Get().LoginMember;
            tbAddVipPayV1.Text = $"会员加卡支付({payConfig.bkAddVipPay})";
            tbAddVipPayV2.Text = $"会员加卡支付({payConfig.bkAddVipPay})";
            tbSelectedSales.Text = $"请选择导购员({payConfig.SelectedScales})";

            //若有抹零自动计算价格
            AutoFraction(mCurPayItem?.Name);
            if (mCashierConfig.DirectPayAfterCaughtCode) mMaxLength = 19;
            //相同调用
            if (GlobalSetting.Get().DeviceSetting.QtViceEnable)
            {
                if (GlobalSetting.Get().CashierSetting.HintClientPayByFcae)
                {
                    QtUtils.Get().callFacePay(DecimalUtils.Format(mOrder.getUnpaidPrice()), false,
                        OnFacePayCallback);
                }
                else
                {
                    if (GlobalSetting.Get().DeviceSetting.DirectCallFacePay) QtUtils.Get().callFacePay("", true, null);
                }
            }

            if (IsShowDiscountCoupon)
            {
                tbMeiTuanCoupon.Text = "美团优惠券(" + PayShotCut.Get().MTCoupon.ToString() + ")";
                tbDouYinCoupon.Text = "抖音优惠券(" + PayShotCut.Get().DYCoupon.ToString() + ")";
                spMDAndDY.Visibility = Visibility.Visible;
            }

            if (Debug.isBelveRio)
            {
                ClickBonusPay.Visibility = Visibility.Collapsed;
                ClickMemberPay.Visibility = Visibility.Collapsed;
                ClickQZSwipCard.Visibility = Visibility.Visible;
                ClickQZMemberPay.Visibility = Visibility.Visible;
            }

            var width = SystemParameters.PrimaryScreenWidth;
            var height = SystemParameters.PrimaryScreenHeight;

            if (Math.Abs(width - 800) < 1 && Math.Abs(height - 600) < 1)
            {
                // title
                gTitleInfo.Height = 26;
                // list
                lvPayList.Height = 80;
                // price
                tvInputPrice.FontSize = 16;
                // item
                tvPayMethodCur.FontSize =
                    tbTotalHint.FontSize =
                        tbPayedHint.FontSize =
                            tbNeedPayHint.FontSize = 20;
                // pay price
                tbTotalHintPrice.FontSize =
                    tbPayedHintPrice.FontSize =
                        tbNeedPayHintPrice.FontSize = 24;

                // zhaoling
                tbChangePrice.FontSize = 30;
                gChangePrice.Height = 45;

                tvInputPrice.Margin = new(10, 4, 10, 4);
            }


            RefreshUI();
        }


        protected override void AfterInit()
        {
            IsPrintReceive.Content = cbIsPrintReceive.Content =
                "是否打印结算小票(" + $"{PayShotCut.Get().bkPrintReceipt}" + ")";
            OrderFinishIsPrintReceive = mSetting.OrderFinishIsPrintReceive;
        }

        // 选择销售员
        private void SelectedScales()
        {
            OnClickSaleStaff();
        }

        //点击选择销售员
        private void OnClickSaleStaff()
        {
            if (mOrder.sale_staff != null)
            {
                //取消选择
                mOrder.sale_staff = null;
                lvSaleStaff.SelectedItem = null;
                tbSelectedSales.Text = $"请选择导购员({PayShotCut.Get().SelectedScales})";
            }
            else
            {
                //权限相关逻辑
                if (AuthManager.Get().unable("选择销售员"))
                {
                    var comeOn = false;

                    var d = new ApplyForRightDialog(this, "选择销售员");
                    d.SetListener(param => { comeOn = true; });
                    d.ShowDialog();

                    if (!comeOn) return;
                }

                ShowSaleStaffListPop();
            }
        }

        //展示选择销售员列表
        private void ShowSaleStaffListPop()
        {
            //如果弹窗还打开着先关闭
            if (Pop.IsOpen)
            {
                Pop.IsOpen = false;
                return;
            }

            //如果销售员列表为0
            if (mListStaff.Count == 0)
            {
                this.ToastWaring("尚未设置导购员", 2);
                return;
            }

            Pop.IsOpen = true;
            lvSaleStaff.SelectedIndex = 0;
        }


        private void BindViewPayEvent(IInputElement c, string payName)
        {
            if (IsRefundOrder) return;
            c.PreviewMouseLeftButtonUp += (o, e) =>
            {
                switch (payName)
                {
                    case "企智刷卡":
                        QzSwipCardPay();
                        e.Handled = true;
                        break;
                    case "企智刷码":
                        QzMemberPay();
                        e.Handled = true;
                        break;
                    default:
                        SetClickStyle(c);
                        foreach (var payItem in mListPayItem.Where(payItem => payItem.Name.Equals(payName)))
                        {
                            if (NewPayDialog)
                            {
                                GoToPay(payItem);
                            }
                            else
                            {
                                SelectPayItem(payItem);
                            }

                            e.Handled = true;
                            break;
                        }

                        break;
                }
            };
        }

        private void QzSwipCardPay()
        {
            var cashierSetting = GlobalSetting.Get().CashierSetting;
            if (cashierSetting.AutoEraseEnable && cashierSetting.EraseOnlyCash)
            {
                var method = mOrder.GetPayByName("抹零");
                if (method != null)
                {
                    mOrder.RemovePay(method);
                    RefreshUI();
                }
            }

            var d = new QzSwipCardPayDialog(mOrder, this);
            d.SetListener(method =>
            {
                mOrderMng.AddPay(method);
                OnPayOnce(method);
            });
            d.ShowDialog();
            SelectPayItemByName("现金支付");
            SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            RefreshUI();
        }

        private void QzMemberPay()
        {
            var cashierSetting = GlobalSetting.Get().CashierSetting;
            if (cashierSetting.AutoEraseEnable && cashierSetting.EraseOnlyCash)
            {
                var method = mOrder.GetPayByName("抹零");
                if (method != null)
                {
                    mOrder.RemovePay(method);
                    RefreshUI();
                }
            }

            mQzMemberPayDialog?.Close();
            mQzMemberPayDialog = new QzMemberPayDialog(this, mOrder, null);
            mQzMemberPayDialog.SetListener(method =>
            {
                mOrderMng.AddPay(method);
                OnPayOnce(method);
            });
            mQzMemberPayDialog.ShowDialog();
            SelectPayItemByName("现金支付");
            SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            RefreshUI();
        }

        //美团优惠券
        private void MtCoupon()
        {
            if (Global.sOfflineMode)
            {
                ToastWaring("离线模式暂不支持该功能", 2);
                return;
            }

            PayBsProxy.ShowInputMeiTuanCouponDialog(this, mOrder, (suc, method, msg) =>
            {
                if (suc)
                {
                    var useOnDiscountPrice = GlobalSetting.Get().CashierSetting.IsUsedDiscountCouponOnDiscountPrice;
                    if (!useOnDiscountPrice)
                    {
                        var erase = mOrder.GetPayByName("抹零");
                        if (erase != null)
                        {
                            mOrder.RemovePay(erase);
                            RefreshUI();
                        }

                        mOrder.CancelDiscountsPrice();
                    }

                    var unpay = mOrder.getUnpaidPrice();
                    if (DecimalExtensions.Gt(method.price, unpay) && DecimalExtensions.Gt(unpay, 0f))
                        method.price = unpay;
                    mOrderMng.AddPay(method);
                    OnPayOnce(method);
                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                }
                else
                {
                    Toast.WaringGlobal(msg);
                }
            });
        }

        //抖音优惠券
        private void DyCoupon()
        {
            if (Global.sOfflineMode)
            {
                ToastWaring("离线模式暂不支持该功能", 2);
                return;
            }

            PayBsProxy.ShowInputDouYinCouponDialog(this, mOrder, (suc, method, msg) =>
            {
                if (suc)
                {
                    var useOnDiscountPrice = GlobalSetting.Get().CashierSetting.IsUsedDiscountCouponOnDiscountPrice;
                    if (!useOnDiscountPrice)
                    {
                        var erase = mOrder.GetPayByName("抹零");
                        if (erase != null)
                        {
                            mOrder.RemovePay(erase);
                            RefreshUI();
                        }

                        mOrder.CancelDiscountsPrice();
                    }

                    var unpay = mOrder.getUnpaidPrice();
                    if (DecimalExtensions.Gt(method.price, unpay) && DecimalExtensions.Gt(unpay, 0f))
                        method.price = unpay;
                    mOrderMng.AddPay(method);
                    OnPayOnce(method);
                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                }
                else
                {
                    Toast.WaringGlobal(msg);
                }
            });
        }

        /**
             * 切换支付方式
             */
        public void SetClickStyle(IInputElement c)
        {
            if (c.Equals(ClickCashPay))
            {
                CashPay.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                CashPay.Foreground = Brushes.White;
                BrushCodePay.Background =
                    BonusPay.Background =
                        MemberPay.Background =
                            ShoppingCardPay.Background =
                                SelfDefinedPay.Background = Brushes.LightGray;

                BrushCodePay.Foreground =
                    BonusPay.Foreground =
                        MemberPay.Foreground =
                            ShoppingCardPay.Foreground =
                                SelfDefinedPay.Foreground = Brushes.Black;
            }

            if (Equals(c, ClickBrushCodePay))
            {
                BrushCodePay.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                BrushCodePay.Foreground = Brushes.White;
                CashPay.Background =
                    BonusPay.Background =
                        MemberPay.Background =
                            ShoppingCardPay.Background =
                                SelfDefinedPay.Background = Brushes.LightGray;
                CashPay.Foreground =
                    BonusPay.Foreground =
                        MemberPay.Foreground =
                            ShoppingCardPay.Foreground =
                                SelfDefinedPay.Foreground = Brushes.Black;
            }

            if (Equals(c, ClickBonusPay))
            {
                BonusPay.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                BonusPay.Foreground = Brushes.White;
                CashPay.Background =
                    BrushCodePay.Background =
                        MemberPay.Background =
                            ShoppingCardPay.Background =
                                SelfDefinedPay.Background = Brushes.LightGray;
                CashPay.Foreground =
                    BrushCodePay.Foreground =
                        MemberPay.Foreground =
                            ShoppingCardPay.Foreground =
                                SelfDefinedPay.Foreground = Brushes.Black;
            }

            if (Equals(c, ClickMemberPay))
            {
                MemberPay.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                MemberPay.Foreground = Brushes.White;
                CashPay.Background =
                    BonusPay.Background =
                        BrushCodePay.Background =
                            ShoppingCardPay.Background =
                                SelfDefinedPay.Background = Brushes.LightGray;
                CashPay.Foreground =
                    BonusPay.Foreground =
                        BrushCodePay.Foreground =
                            ShoppingCardPay.Foreground =
                                SelfDefinedPay.Foreground = Brushes.Black;
            }

            if (Equals(c, ClickShoppingCardPay))
            {
                ShoppingCardPay.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                ShoppingCardPay.Foreground = Brushes.White;
                CashPay.Background =
                    BonusPay.Background =
                        MemberPay.Background =
                            BrushCodePay.Background =
                                SelfDefinedPay.Background = Brushes.LightGray;
                CashPay.Foreground =
                    BonusPay.Foreground =
                        MemberPay.Foreground =
                            BrushCodePay.Foreground =
                                SelfDefinedPay.Foreground = Brushes.Black;
            }

            if (Equals(c, ClickSelfDefinedPay))
            {
                SelfDefinedPay.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                SelfDefinedPay.Foreground = Brushes.White;
                CashPay.Background =
                    BonusPay.Background =
                        MemberPay.Background =
                            ShoppingCardPay.Background =
                                BrushCodePay.Background =
                                    Brushes.LightGray;
                CashPay.Foreground =
                    BonusPay.Foreground =
                        MemberPay.Foreground =
                            ShoppingCardPay.Foreground =
                                BrushCodePay.Foreground = Brushes.Black;
            }
        }

        public override void EndInit()
        {
            base.EndInit();

            if (IsRefundOrder) return;
            if (mOrder.isLogined() && IsShowVipCoupon() && isfristerloading && !Global.sOfflineMode) //如果会员存在且有资格调用会员优惠券
            {
                PostDelay((() =>
                {
                    if (isClosed) return;
                    isfristerloading = false;
                    PayBsProxy.MemberSelectCoupon(this, mOrder.member.getCardNo(), list =>
                    {
                        if (list.Count <= 0)
                        {
                            SetDefaultPay();
                        }
                        else
                        {
                            var d = new MemberSelectCouponDialog(this, mOrder, list);
                            d.Closed += (sender, args) =>
                            {
                                RefreshUI();
                                SetDefaultPay();
                            };
                            d.ShowDialog();
                        }
                    });
                }), 200);
            }
            else SetDefaultPay();
        }

        /**
         * 设置默认支付方式
         */
        public void SetDefaultPay()
        {
            if (isShoppingAutoPay || isShoppingCashPay) return;
            //如果登录登录会员以后优先余额支付
            if (GlobalSetting.Get().CashierSetting.WalletPayAfterLogin && mOrder.isLogined())
            {
                mLimit = GetLimitPrice();
                PostDelay((() =>
                {
                    if (isClosed) return;
                    SelectPayItemByName("余额支付");
                }), 200);
            }
            else
            {
                //是否根据设置设置默认支付方式
                var defPay = GlobalSetting.Get().CashierSetting.DefPay;
                if (!string.IsNullOrEmpty(defPay))
                {
                    //如果设置成无默认支付方式
                    if (defPay.Equals("无"))
                    {
                        mLimit = GetLimitPrice();
                        return;
                    }

                    //如果设置成扫码支付或者余额支付应该延迟打开
                    if (defPay.EqualsAnyOne(new[] { "刷码支付", "余额支付", "积分支付" }))
                    {
                        PostDelay(() =>
                        {
                            if (isClosed) return;
                            SelectPayItemByName(defPay);
                        }, 200);
                    }
                    else
                    {
                        SelectPayItemByName(defPay);
                    }
                }
                else
                {
                    //默认选中现金支付
                    SelectPayItemByName("现金支付");
                }

                if (mCurPayItem == null) return;
                if (mCurPayItem.Name.Equals("现金支付"))
                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            }
        }

        /**
         * 手动核销查单
         */
        public void WriteOffThis()
        {
            var originMoney = DecimalUtils.Format(mOrder.getUnpaidPrice());
            var limingMethod = mOrder.GetPayByName("抹零");
            //单子有抹零且不含现金支付直接取消抹零
            if (limingMethod != null)
                if (limingMethod.is_auto && !mOrder.ContainPay("现金支付"))
                {
                    mOrder.RemovePay(limingMethod);
                    RefreshUI();
                }

            if (ShopConfigUtils.Get().GetShopId().Equals("156143"))
            {

                var method = HmgPos.QueryPay();
                if (method == null) return;
                mOrderMng.AddPay(method);
                OnPayOnce(method);
                SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            }
            else
            {
                var d = new MicroPayDialog(originMoney, mOrder, this, null, false);
                d.SetQueryMode(true);
                d.SetListener(method =>
                {
                    RunOnUiThread((() =>
                    {
                        if (method != null)
                        {
                            mOrderMng.AddPay(method);
                            OnPayOnce(method);
                            SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                        }
                        else
                        {
                            RefreshUI();
                        }
                    }));
                });
                d.ShowDialog();
            }
        }

        /**
         * lvPayList滑到最下面
         */
        private void ScrollToBottom()
        {
            try
            {
                var firstChild = VisualTreeHelper.GetChild(lvPayList, 0);
                var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(firstChild, 0);
                scrollViewer.ScrollToBottom();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public void GoToPay(PayItemModel payItemModel)
        {
            if (IsRefundOrder) return;
            var payName = payItemModel.Name ?? "";
            //天阙
            if (payName.EqualsAnyOne(new[] { "天阙直连支付" }))
            {
                SelectedThirdPartyPay();
                return;
            }

            bool isGoto = true;
            if (NewPayDialog)
            {
                if (!BankAndCustomIsDirectPay && (payName.Equals("银行卡") || methodList.Contains(payName)))
                {
                    this.AlertDialog($"是否确认使用{payName}支付?", () => { isGoto = true; }, () => { isGoto = false; },
                        "确定",
                        "取消");

                    if (!isGoto) return;
                }
            }
            else
            {
                tvPayMethodCur.Text = payName;
            }

            if (isShoppingAutoPay) //购物车界面快捷扫码调用
            {
                PayBsProxy.AutoEraseOnlyMobile(mOrder, "刷码支付");
                var price = mOrder.getUnpaidPrice();
                LogHelper.Info($"购物车界面快速扫码支付,订单号{mOrder.getNo()},金额{price},付款码{AutoCode}");
                PostDelay(() =>
                {
                    if (isClosed) return;
                    if (mDialogMicroPay is { IsVisible: true })
                    {
                        mDialogMicroPay?.OnGetCode(AutoCode);
                        mDialogMicroPay.mPayCode = AutoCode;
                    }
                }, 400);
                mDialogMicroPay?.Close();
                mDialogMicroPay = new MicroPayDialog(DecimalUtils.Format(price), mOrder, null, null, false);
                mDialogMicroPay.SetListener(method =>
                {
                    RunOnUiThread((() =>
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
                    }));
                });
                mDialogMicroPay.ShowDialog();
                SelectPayItemByName("现金支付");
                SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            }
            else if (isShoppingCashPay) //购物车界面快捷现金调用
            {
                PayBsProxy.AutoErase(mOrder);
                IsMatcha("现金支付");
                var price = mOrder.getUnpaidPrice();
                LogHelper.Info($"购物车界面快速现金支付,订单号{mOrder.getNo()},金额{price}");
                var method = new PayMethod(payName, price, price);
                PrePay(method);
                SelectPayItemByName("现金支付");
                SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            }
            else //正常情况
            {
                var input = GetPrice();

                var isCash = payName.Equals("现金支付");
                var isMicroPay = payName.Equals("刷码支付");
                float erasePrice = 0;

                var erase = mOrder.GetPayByName("抹零");
                if (erase != null)
                {
                    erasePrice = erase.price;
                }

                IsMatcha(payName); //是否自动抹零;
                if (methodList.Contains(payName))
                {
                    if (Math.Abs(DecimalUtils.Trim(unpaidPrice, 2) - DecimalUtils.Trim(tvInputPrice.Text, 2) -
                                erasePrice) < 0.001
                       ) //如果输入价格等于未付金额应该减去抹零金额
                    {
                        tvInputPrice.Text = mInputTxt = unpaidPrice;
                    }
                }

                if (isMicroPay)
                {
                    var cur = mOrder.getUnpaidPrice();
                    if (_eraseChange || cur < DecimalUtils.Trim(GetPrice(), 2))
                        SetPrice(DecimalUtils.Format(cur));
                }

                var price = DecimalUtils.Trim(mInputTxt, 2);

                if (price < 0)
                {
                    this.AlertDialog("输入金额有误,请重新输入");
                    SetPrice("");
                    return;
                }

                var unpay = mOrder.getUnpaidPrice();

                if (isMicroPay && Utils.IsPayAuthCode(input))
                {
                    PayBsProxy.AutoEraseOnlyMobile(mOrder, "刷码支付");
                    unpay = mOrder.getUnpaidPrice();
                    SetPrice(DecimalUtils.Format(unpay));
                    if (GlobalSetting.Get().CashierSetting.DirectPayAfterCaughtCode)
                    {
                        LogHelper.Info("收银界面快速扫码支付");
                        PostDelay(() =>
                        {
                            if (isClosed) return;
                            if (mDialogMicroPay is { IsVisible: true })
                            {
                                mDialogMicroPay?.OnGetCode(input);
                                mDialogMicroPay.mPayCode = input;
                            }
                        }, 400);
                        var method = new PayMethod(payName, unpay, 0);
                        PrePay(method);
                    }
                    else
                    {
                        Toast.WaringGlobal("未开启收银界面快捷扫码收款");
                    }
                }
                else
                {
                    decimal payD;
                    if (isCash)
                    {
                        var surplus = price - unpay;
                        if (surplus > 0)
                        {
                            if (surplus >= 100)
                            {
                                Toast.WaringGlobal("找零金额不能大于100");
                                ClearInput();
                                return;
                            }

                            price = price - (mOrder.change_price = surplus);
                            SetUiChangePrice(mOrder.change_price);
                        }
                    }
                    else
                    {
                        SetUiChangePrice(0);
                    }
                    //付款项
                    payD = DecimalUtils.Trim2decimal((double)(unpay - price));
                    if (payD < 0 && !payName.Equals("刷码支付"))
                    {
                        Toast.WaringGlobal("支付金额不能大于待付金额");
                        SetPrice("");
                        return;
                    }

                    PayMethod method = new PayMethod(payName, price,
                        DecimalUtils.Trim(mInputTxt, 2));
                    PrePay(method);
                }
            }
        }


        //输入优惠券代金券优惠码充值码等等
        private void ShowInputCouponCodeDialog()
        {
            if (Global.sOfflineMode)
            {
                ToastWaring("离线模式暂不支持该功能");
            }
            else if (mOrder.isLogined() && IsShowVipCoupon())
            {
                PayBsProxy.MemberSelectCoupon(this, mOrder.member.getCardNo(), list =>
                {
                    if (list == null || list.Count <= 0)
                    {
                        PayBsProxy.ShowInputCouponDialog(this, mOrder, (suc, method, msg) =>
                        {
                            if (suc)
                            {
                                OnPayOnce(method);
                                SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                            }
                            else
                            {
                                Toast.WaringGlobal(msg);
                            }
                        });
                    }
                    else
                    {
                        var d = new MemberSelectCouponDialog(this, mOrder, list);
                        d.ShowDialog();
                        RefreshUI();
                        SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                    }
                });
            }
            else
            {
                PayBsProxy.ShowInputCouponDialog(this, mOrder, (suc, method, msg) =>
                {
                    if (suc)
                    {
                        OnPayOnce(method);
                        SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                    }
                    else
                    {
                        Toast.WaringGlobal(msg);
                    }
                });
            }
        }

        private void ShowEraseDialog()
        {
            PayBsProxy.ShowEraseDialog(this, mOrder, (suc, msg) =>
            {
                if (suc)
                {
                    RefreshUI();
                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                }
                else
                {
                    Toast.WaringGlobal(msg);
                }
            });
        }


        //v3版本采用
        public PayItemModel GetPayItemByName(string name)
        {
            return mListPayItem.FirstOrDefault(item => item.Name.Equals(name));
        }

        /**
         * v3版本采用
         * 选中支付方式
         */
        private void SelectPayItem(PayItemModel payItem)
        {
            if (IsRefundOrder) return;
            mCurPayItem = payItem;
            var payName = payItem.Name ?? "";
            tvPayMethodCur.Text = payName;
            //天阙
            if (payName.EqualsAnyOne(new[] { "天阙直连支付" }))
            {
                SelectedThirdPartyPay();
                return;
            }

            var isGoto = true;
            if (NewPayDialog)
            {
                if (!BankAndCustomIsDirectPay && (payName.Equals("银行卡") || methodList.Contains(payName)))
                {
                    this.AlertDialog($"是否确认使用{payName}支付?", () => { isGoto = true; }, () => { isGoto = false; },
                        "确定",
                        "取消");

                    if (!isGoto) return;
                }
            }
            else
            {
                tvPayMethodCur.Text = payName;
            }

            mLimit = GetLimitPrice();
            RefreshUI();
            mResetInput = true;

            IsMatcha(payName); //是否自动抹零;
            var unpay = mOrder.getUnpaidPrice();
            if (methodList.Contains(payName)) tvInputPrice.Text = mInputTxt = unpaidPrice;
            mLimit = GetLimitPrice();

            if (!payName.Equals("现金支付") && string.IsNullOrEmpty(mInputTxt))
            {
                SetPrice(DecimalUtils.Format(unpay));
            }
            else if (payName.Equals("现金支付"))
            {
                var unpay1 = mOrder.getUnpaidPrice();

                if (!string.IsNullOrEmpty(mInputTxt))
                {
                    if (DecimalUtils.Trim(mInputTxt, 2) > unpay1)
                        SetPrice(DecimalExtensions.Format(unpay1));
                }
                else
                {
                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(unpay1) : "");
                }
            }
            else
            {
                if (_eraseChange || unpay < DecimalUtils.Trim(GetPrice(), 2))
                    SetPrice(DecimalUtils.Format(unpay));
            }

            switch (payName)
            {
                case "刷码支付":
                case "购物卡":
                    OnClickConfirm();
                    break;
                case "积分支付":
                case "余额支付":
                    float price = 0;
                    if (!string.IsNullOrEmpty(mInputTxt))
                    {
                        if (DecimalUtils.Trim(mInputTxt, 2) <= 0)
                        {
                            this.AlertDialog("输入金额有误,请重新输入");
                            SetPrice("");
                            return;
                        }

                        price = DecimalUtils.Trim(mInputTxt, 2);
                    }

                    var kind = "会员余额";
                    if (payName.Equals("积分支付")) kind = "会员积分";
                    OnClickMemberContainer(price, kind);
                    break;
                case "银行卡":
                    mResetInput = true;
                    var str = IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "";
                    SetPrice(str);
                    break;
            }
        }

        private void IsMatcha(string payName)
        {
            if (!mCashierConfig.AutoEraseEnable || !mCashierConfig.EraseOnlyCash) return;
            switch (payName)
            {
                case "现金支付":
                    if (AutoFraction(payName))
                    {
                        _eraseChange = true;
                        RefreshUI();
                    }
                    return;
                case "刷码支付":
                    {
                        var tempPay = mOrder.GetPayByName("抹零");
                        if (tempPay == null) return;
                        if (mCashierConfig.EraseOnlyMobile) return;
                        if (tempPay.is_auto)
                        {
                            mOrder.RemovePay(tempPay);
                            _eraseChange = true;
                            RefreshUI();
                        }

                        break;
                    }
                default:
                    var payMethod = mOrder.GetPayByName("抹零");
                    var isMemberPay = payMethod is not { is_auto: true } || mOrder.ContainPay("现金支付");
                    if (isMemberPay) return;
                    mOrder.RemovePay(payMethod);
                    _eraseChange = true;
                    RefreshUI();
                    return;
            }
        }

        /**
         * 设置输入价格相关信息
         */
        private void SetPrice(string price)
        {
            if (DecimalUtils.Trim(price, 2) >= mLimit)
            {
                price = DecimalUtils.Format(mLimit);
                mResetInput = true;
            }

            tvInputPrice.Text = mInputTxt = price;
            tvInputPrice.FontSize = mInputTxt.Length > 10 ? 28 : 30;
            OnInputPriceChanged(mCurPayItem?.Name, mInputTxt);
        }


        private void OnInputPriceChanged(string payMethod, string value)
        {
            if (isClosed || IsClosing || string.IsNullOrEmpty(payMethod)) return;
            if (!payMethod.Equals("现金支付")) return;

            var unpay = mOrder.getUnpaidPrice();
            var inputPrice = DecimalUtils.Trim(value, 2);
            float surplus = 0;
            if (inputPrice > unpay)
                surplus = DecimalUtils.Trim(inputPrice - unpay, 2);
            SetUiChangePrice(surplus);
        }

        public void SetUiChangePrice(float changePrice)
        {
            if (mOrder.isPayup())
            {
                return;
            }

            switch (changePrice)
            {
                case < 0:
                    return;
                case > 100:
                    changePrice = 0;
                    break;
            }

            var saveChangeToMember = this.ggMemberSaveChangePrice.Visibility == Visibility.Visible &&
                             this.cbMemberSaveChangePrice.IsChecked.HasValue
                             && this.cbMemberSaveChangePrice.IsChecked.Value;

            if (saveChangeToMember)
            {
                if (MemberRemnantStrategy > 0)
                {
                    var dc = Math.Round(MemberRemnantStrategy, 1);
                    changePrice = (float)(changePrice > 0 ? changePrice : 0);
                    var chp2Decimal = new decimal(changePrice);
                    MemberRemnantStrategyToTopUp = chp2Decimal <= 0
                        ? 0
                        : new decimal(DecimalUtils.Trim(chp2Decimal % dc, 2));

                    mOrder.save_price = DecimalUtils.Trim(MemberRemnantStrategyToTopUp, 2);
                    mOrder.change_price = changePrice - DecimalUtils.Trim(MemberRemnantStrategyToTopUp, 2);
                    UIChangePrice = Format2(mOrder.change_price);
                    tbMemberSaveChangePrice.Text =
                        MemberRemnantStrategyToTopUp > 0
                            ? DecimalUtils.Format(DecimalUtils.Trim(MemberRemnantStrategyToTopUp, 2))
                            : "";
                }
                else
                {
                    changePrice = (float)(changePrice > 0 ? changePrice : 0);
                    mOrder.change_price = changePrice;
                    UIChangePrice = Format2(changePrice);
                    tbMemberSaveChangePrice.Text = "";
                    MemberRemnantStrategyToTopUp = 0;
                }
            }
            else
            {
                mOrder.change_price = changePrice;
                UIChangePrice = Format2(changePrice);
                tbMemberSaveChangePrice.Text = "";
                MemberRemnantStrategyToTopUp = 0;
            }
        }


        /**
         * 展示折扣异能
         */
        private void ShowDiscountDialog()
        {
            PayBsProxy.ShowDiscountDialog(this, mOrder, rate =>
            {
                AutoFraction(mCurPayItem?.Name);
                RefreshUI();
                SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            }, err => { Toast.WaringGlobal(err); });
        }

        //注册热键
        private void RegisterHotKey()
        {
            var payShotCut = PayShotCut.Get();
            var hotkeyMap = new Map<Key, Action>();
            hotkeyMap.Put(MainShotCut.Get().HangupOrder, HangUp, KeyAlreadyExistAction.REPLACE);
            if (!NewPayDialog)
            {
                hotkeyMap.Put(payShotCut.Pay, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            }
            else
            {
                hotkeyMap.Put(Key.Return, GoMicroPay, KeyAlreadyExistAction.REPLACE);
            }

            hotkeyMap.Put(MainShotCut.Get().LoginMember, LoginMemberContainer, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(payShotCut.bkFriendPirce, SetFriendPrice, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(payShotCut.WriteOff, WriteOffThis, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(Key.Delete, ClearInput, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            hotkeyMap.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            if (LocalData.Get("IS_TQ_PAY", "").Equals("true") && DirectPayChannelUtils.Get().GetIsSignSuccess())
            {
                hotkeyMap.Put(payShotCut.SelectSaleStaff, SelectedThirdPartyPay, KeyAlreadyExistAction.REPLACE);
                if (payShotCut.SelectSaleStaff == Key.F10)
                    hotkeyMap.Put(Key.System, SelectedThirdPartyPay, KeyAlreadyExistAction.REPLACE);
            }

            HotKeyManager.Get().Register(this, hotkeyMap);
        }

        /**
         * 应用好友会员价
         */
        public void SetFriendPrice()
        {
            if (IsRefundOrder) return;
            var order = mOrder;
            if (!order.isLogined()) return;
            var grade = PayShotCut.Get().SetFriendPirceGiade;
            if (grade == null) return;
            this.AlertDialog("是否应用好友会员价", () =>
            {
                var index = int.Parse(grade.vip_price_index);
                if (index >= 0)
                {
                    order.isFriendPrice = true;
                    order.SetFriendPrice(index);
                }

                SelectPayItemByName("现金支付");
                RefreshUI();
                SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            });
        }

        private void GoMicroPay()
        {
            if (IsRefundOrder)
            {
                OnClickRefund();
                return;
            }

            if (Utils.IsPayAuthCode(GetPrice())) GoToPay(GetPayItemByName("刷码支付"));
        }

        private void RefreshUI()
        {
            var order = mOrder;
            float total = order.getTotalPrice();
            float paid = order.getPaidPrice();
            float unpay = DecimalUtils.Trim(total - paid, 2);
            UITotalPrice = Format2(total);
            if (IsRefundOrder) unpay = total;
            UIUnPayPrice = Format2(unpay);
            if (IsRefundOrder) paid = 0;
            UIPayedPrice = Format2(paid + order.change_price);
            SetUiChangePrice(order.change_price);
            if (!this.IsClosing) lvPayList.Items.Refresh();
            //会员相关信息
            var loginInfo = "未登录";
            if (order.isLogined())
            {
                var m = order.member;
                var tel = m.tel;
                if (tel.Length >= 11) tel = tel.Substring(0, 3) + "****" + tel.Substring(7, 4);
                loginInfo = tel + "  ";
                switch (mOrder.member.name.Length)
                {
                    case < 2:
                        break;
                    case 2:
                        loginInfo += mOrder.member.name.Substring(0, 2);
                        break;
                    default:
                        loginInfo += mOrder.member.name.First() + "";
                        for (var i = 0; i < mOrder.member.name.Length - 2; i++)
                        {
                            loginInfo += "*";
                        }

                        loginInfo += mOrder.member.name.Last() + "";
                        break;
                }

                login.Visibility = Visibility.Collapsed;
                tlMemberName.Visibility = Visibility.Visible;
                tlMemberBalance.Visibility = Visibility.Visible;

                tlMemberName.Text = loginInfo;

                var cash = "";
                var bonus = "";
                if (!Global.sOfflineMode)
                {
                    var c = order.member.cash_balance ?? "";
                    cash = c.Equals("*") ? $"*" : c;
                    bonus = DecimalUtils.Format(order.member.bonus);
                }
                else
                {
                    cash = $"*";
                    bonus = $"*";
                }

                tlMemberBalance.Text = $"余额：{cash} 积分：{bonus}";
                if (MemberRemnantStrategy > 0) ggMemberSaveChangePrice.Visibility = Visibility.Visible;
            }
            else
            {
                login.Visibility = Visibility.Visible;
                login.Text = string.Format("登录会员({0})", MainShotCut.Get().LoginMember);
                tlMemberName.Visibility = Visibility.Collapsed;
                tlMemberBalance.Visibility = Visibility.Collapsed;
                ggMemberSaveChangePrice.Visibility = Visibility.Collapsed;
                MemberRemnantStrategyToTopUp = 0;
            }
        }


        /**
         * 退格
         */
        public void BackSpace()
        {
            var length = mInputTxt.Length;

            if (length == 1 || mResetInput)
            {
                ClearInput();
                return;
            }

            if (length > 0) SetPrice(mInputTxt.Substring(0, length - 1));
        }

        public void OnPayOnce(PayMethod payMethod)
        {
            if (ivPayupStamp.Visibility == Visibility.Visible) return;
            var unpay = mOrder.getUnpaidPrice();
            if (unpay < DecimalUtils.Trim(mInputTxt, 2)) SetPrice(DecimalUtils.Format(unpay));

            mResetInput = true;
            RefreshUI();
            var payup = mOrder.isPayup();
            ThreadPool.GetAvailableThreads(out var worker, out var io);
            LogHelper.Info($"支付完成，isPayup：{payup}，存量线程数量：{worker}，{io}");
            if (payup)
            {
                PreFinishOrder();
            }
            else
            {
                mIsPaying = false;
            }
        }

        /**
         * v3版本新增
         */
        private void PreFinishOrder()
        {
            var finalPayTask = new FinalPayTask(mOrder)
            {
                ActionOnAddPay = p =>
                {
                    lock (this)
                    {
                        mOrderMng.AddPay(p);
                    }
                }
            };
            TaskManager.Get().Enqueue(finalPayTask, res =>
            {
                var suc = res.IsSucceed;

                //关闭天穹人脸
                QtUtils.Get().cancelFacePay();
                var order = mOrder;
                if (!isClosed) RefreshUI();
                if (suc)
                {
                    if (order.isPayup())
                    {
                        QtUtils.Get().ShowProMenu(order);
                        TaskManager.Get().Enqueue(new FinishOrderTask(order), OnOrderFinish);
                    }
                    else
                    {
                        LogHelper.Warn("finalPayTask后没有完全结账", order);
                        mIsPaying = false;
                    }
                }
                else
                {
                    LogHelper.Warn("finalPayTask失败", res.Exception);
                    Toast.WaringGlobal(res.ErrMsg);
                    this.HintDialog(res.ErrMsg);
                    mResetInput = true;
                    mIsPaying = false;
                }
            });
        }

        /**
         * 订单完成
         */
        private void OnOrderFinish(TaskResult<bool> result)
        {
            if (!result.IsSucceed)
            {
                Toast.WaringGlobal(result.ErrMsg);
                LogHelper.Error(result.Exception, "OnOrderFinish异常");
                mIsPaying = false;
                return;
            }

            CalculatePayWay();
            //会员存零
            if (MemberRemnantStrategyToTopUp > 0 && mOrder.isLogined())
            {
                var paramsMap = new ParamsMap();
                paramsMap.Put("card_no", mOrder.member.card_no);
                paramsMap.Put("original_price", MemberRemnantStrategyToTopUp.ToString("F"));
                var payDetail = new JsonObject
                {
                    ["pay_method"] = "现金支付",
                    ["price"] = MemberRemnantStrategyToTopUp.ToString("F")
                };
                paramsMap.Put("pay_detail", payDetail.ToString());
                HttpRequester.Post<MemberRechargeResult>(ApiClient.RECHARGE, paramsMap, data =>
                {
                    if (data.IsSucceed()) Toast.SuccessGlobal($"会员存零{MemberRemnantStrategyToTopUp:F}元");
                }, null);
            }

            ShopConfigUtils.Get().saveSerialNo(mOrder.getSerialNoInt());
            lvPayList.ItemsSource = new List<PayMethod>(mOrder.pay_list);
            var realPrice = DecimalUtils.Format(mOrder.getProRealPrice());
            var receivedPrice = DecimalUtils.Format(DecimalUtils.Trim(realPrice, 2) + DecimalUtils.Trim(UIChangePrice, 2) +
                                                    DecimalUtils.Trim(MemberRemnantStrategyToTopUp, 2));
            mOrderMng.Clear();
            if (isClosed) return;
            if (DecimalUtils.Trim(UIChangePrice, 2) > 0 && IsVoiceBroadcast)
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("找零" + UIChangePrice + "元"), "DEF_QUEUE_TAG", 50);

            if (IsTouchModel)
            {
                TouchScreenMainWindowDialog.mOrderPros.Clear();
                mFinishOrder?.Invoke(new List<string>
                {
                    realPrice, receivedPrice, UIChangePrice,
                    DecimalUtils.Format(DecimalUtils.Trim(MemberRemnantStrategyToTopUp, 2))
                });
                Close();
            }
            else
            {
                TouchScreenMainWindowDialog.mOrderPros.Clear();
                ivPayupStamp.Visibility = Visibility.Visible;
                if (IsCloseFinalDialog)
                {
                    mFinishOrder?.Invoke(new List<string>
                    {
                        realPrice, receivedPrice, UIChangePrice,
                        DecimalUtils.Format(DecimalUtils.Trim(MemberRemnantStrategyToTopUp, 2))
                    });
                    Close();
                }
                else
                {
                    tvInputPrice.IsEnabled = false;
                    tvPayMethodCur.Text = "";
                    HotKeyManager.Get().UnRegister(this);
                    IsClosing = true;
                    DelayClose();
                    var hotkeyMap = new Map<Key, Action>();
                    hotkeyMap.Put(MainShotCut.Get().HangupOrder, HangUp, KeyAlreadyExistAction.REPLACE);
                    hotkeyMap.Put(MainShotCut.Get().Refund, Close, KeyAlreadyExistAction.REPLACE);
                    hotkeyMap.Put(MainShotCut.Get().QuickRefun, () =>
                    {
                        if (!IsClosing) return;
                        Close();
                        MAction?.Invoke("快速退款");
                    }, KeyAlreadyExistAction.REPLACE);
                    HotKeyManager.Get().Register(this, hotkeyMap);
                }
            }
        }

        /**
         * 检测刷码支付占比是否异常
         */
        private void CalculatePayWay()
        {
            var monitorTime = JsonUtils.FromJson<long>(LocalData.Get("MONITOR_DATETIME", ""), false);
            var now = DateUtils.getTimeStamp();
            if (now < monitorTime) return;
            var warningRatio = JsonUtils.FromJson<float>(LocalData.Get("WARNIG_RATIO", ""), false);
            var orderNum = JsonUtils.FromJson<int>(LocalData.Get("ORDER_NUM", ""), false);
            if (warningRatio <= 0 || orderNum <= 0) return;
            var microPayCount = JsonUtils.FromJson<int>(LocalData.Get("TOTAL_MICRO_PAY_COUNT", ""), false);
            var payCount = JsonUtils.FromJson<int>(LocalData.Get("TOTAL_PAY_COUNT", ""), false);
            if (payCount >= orderNum && (microPayCount == 0 || (float)microPayCount / payCount <= warningRatio))
            {
                this.HintDialog("系统检测当前支付可能存在异常。可能存在未知的交易风险。请联系您的服务商确认!", false);
            }
        }

        /**
         * 倒计时关闭
         */
        private void DelayClose()
        {
            PostDelay(() =>
            {
                if (isClosed) return;
                timeCount--;
                ivPayupStamp.Visibility = changePriceCount % 2 == 0 ? Visibility.Visible : Visibility.Collapsed;
                if (timeCount <= 0)
                {
                    IsClosing = false;
                    Close();
                }
                else
                {
                    tvClose.Text = timeCount + "秒后关闭";
                    DelayClose();
                }
            }, 1000);
        }

        private void ShowChangePriceStyle()
        {
            PostDelay(() =>
            {
                if (isClosed) return;
                changePriceCount++;
                ShowChangePriceStyle();
            }, 1000);
        }

        /**
         * 点击确认支付
         * v3加了此方法，因为有小键盘
         */
        public void OnClickConfirm()
        {
            if (Pop.IsOpen)
            {
                var item = lvSaleStaff.SelectedItem;
                if (item is Staff payItem)
                {
                    SelectSaleStaff(payItem);
                }

                return;
            }

            if (IsRefundOrder)
            {
                OnClickRefund();
                return;
            }

            //获取输入价格
            var price = DecimalUtils.Trim(mInputTxt, 2);

            if (DecimalExtensions.Eq(price, 0) && mOrder.isPayup() && !mIsPaying)
            {
                mIsPaying = true;
                PreFinishOrder();
                return;
            }

            if (price <= 0)
            {
                this.AlertDialog("输入金额有误,请重新输入");
                SetPrice("");
                return;
            }

            var curPayItem = mCurPayItem;
            curPayItem ??= GetPayItemByName("现金支付");
            var payName = curPayItem.Name;
            var input = GetPrice();
            var isCash = payName.Equals("现金支付");
            if (!isCash || price <= 100000)
                OpDetailUtils.Get().put($"发起收款：{curPayItem.Name}，{DecimalExtensions.Format(price)}");

            float orderPrice = mOrder.getUnpaidPrice();
            if (isCash && Utils.IsPayAuthCode(input))
            {
                PayBsProxy.AutoEraseOnlyMobile(mOrder, "刷码支付");
                orderPrice = mOrder.getUnpaidPrice();
                SetPrice(DecimalUtils.Format(orderPrice));
                if (GlobalSetting.Get().CashierSetting.DirectPayAfterCaughtCode)
                {
                    LogHelper.Info("收银界面快速扫码支付");
                    PostDelay(() =>
                    {
                        if (isClosed) return;
                        if (mDialogMicroPay is { IsVisible: true })
                        {
                            mDialogMicroPay?.OnGetCode(input);
                        }
                    }, 400);
                    SelectPayItemByName("刷码支付");
                }
                else
                {
                    Toast.WaringGlobal("未开启收银界面快捷扫码收款");
                }

                return;
            }

            if (isCash && input.Length > 10 && !Utils.IsPayAuthCode(input))
            {
                ClearInput();
                return;
            }

            if (isCash)
            {
                float surplus = price - orderPrice;
                if (surplus > 0)
                {
                    if (surplus >= 100)
                    {
                        ToastWaring("找零金额不能大于100");
                        ClearInput();
                        return;
                    }

                    price = price - (mOrder.change_price = surplus);
                    SetUiChangePrice(mOrder.change_price);
                }
            }
            else
            {
                SetUiChangePrice(0);
            }

            var unpaid = DecimalUtils.Trim2decimal((double)(orderPrice - price));

            // 判断输入的金额大于未付金额时为支付不成功
            if (unpaid < 0 && !Utils.IsPayAuthCode(input))
            {
                Toast.WaringGlobal("支付金额不能大于待付金额");
                SetPrice("");
                return;
            }

            if (payName.Equals("刷码支付"))
            {
                var method = new PayMethod(payName, price, DecimalUtils.Trim(mInputTxt, 2));
                PrePay(method);
            }
            else
            {
                PayMethod method = new PayMethod(payName, price,
                    DecimalUtils.Trim(mInputTxt, 2));
                PrePay(method);
            }
        }

        private void PrePay(PayMethod payMethod, bool IsFastPayment = false)
        {
            if (IsRefundOrder) return;
            if (mIsPaying)
            {
                Toast.WaringGlobal("正在支付中..");
                return;
            }

            var name = payMethod.Name;
            var price = payMethod.price;

            switch (name)
            {
                case "刷码支付":
                    ShowMicroPayDialog(IsFastPayment);
                    break;
                case "购物卡":
                    PreShoppingCardPay(price);
                    break;
                case "余额支付":
                case "积分支付":
                    var kind = "会员余额";
                    if (name.Equals("积分支付")) kind = "会员积分";
                    OnClickMemberContainer(price, kind);
                    break;
                default:
                    {
                        //支付次数记录
                        if (!name.Equals("现金支付"))
                        {
                            var totalPay = JsonUtils.FromJson<int>(LocalData.Get("TOTAL_PAY_COUNT", ""), false) + 1;
                            LocalData.PutObj("TOTAL_PAY_COUNT", totalPay);
                        }

                        TaskManager.Get().Enqueue(new PayPreCheckTask(mOrder), result =>
                        {
                            if (!result.IsSucceed)
                            {
                                Toast.WaringGlobal(result.ErrMsg);
                                return;
                            }

                            mIsPaying = true;
                            ReportTradeCall(payMethod);
                            var task = new PayTask(mOrder, payMethod)
                            {
                                ActionOnAddPay = p =>
                                {
                                    mOrderMng.AddPay(p);
                                    OnPayOnce(p);
                                    SelectPayItemByName("现金支付");
                                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                                }
                            };
                            TaskManager.Get().Enqueue(task, res =>
                            {
                                if (res.IsSucceed)
                                {
                                    var method = res.Data;
                                    mOrderMng.AddPay(method);
                                    OnPayOnce(method);
                                    SelectPayItemByName("现金支付");
                                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                                }
                                else
                                {
                                    Toast.WaringGlobal(res.ErrMsg);
                                    //上送交易失败
                                    QtUtils.Get().reportTradeFail(mOrder, res.ErrMsg);
                                    mIsPaying = false;
                                }
                            });
                        });
                        break;
                    }
            }

            ScrollToBottom();
        }

        /**
         * 上送交易呼叫
         */
        private void ReportTradeCall(PayMethod payMethod)
        {
            if (!QtUtils.Enable()) return;
            var orderPrice = mOrder.getUnpaidPrice();
            if (Math.Abs(payMethod.price - orderPrice) < 0.001)
            {
                QtUtils.Get().reportTradeCall(mOrder, payMethod.name);
            }
        }

        private void ShowMicroPayDialog(bool isFastPayment = false, string IsThirdPay = "")
        {
            if (PracticeMode)
            {
                Toast.WaringGlobal("练习模式禁止刷码支付");
                return;
            }

            var total = JsonUtils.FromJson<int>(LocalData.Get("TOTAL_MICRO_PAY_COUNT", ""), false) + 1;
            LocalData.PutObj("TOTAL_MICRO_PAY_COUNT", total);
            var total1 = JsonUtils.FromJson<int>(LocalData.Get("TOTAL_PAY_COUNT", ""), false) + 1;
            LocalData.PutObj("TOTAL_PAY_COUNT", total1);

            PayBsProxy.AutoEraseOnlyMobile(mOrder, "刷码支付");
            var originMoney = GetPrice();
            var unpay = mOrder.getUnpaidPrice();
            if (StringExtensions.IsEmpty(originMoney) || Math.Abs(unpay - DecimalUtils.Trim(originMoney, 2)) < 0.01)
                originMoney = DecimalUtils.Format(unpay);
            if (DecimalUtils.Trim(originMoney, 2) > unpay) originMoney = DecimalUtils.Format(unpay);
            mDialogMicroPay?.Close();
            mDialogMicroPay = new MicroPayDialog(originMoney, mOrder, this, mDiyPayChannel, isFastPayment, IsThirdPay)
            {
                ActionVerifyCoupon = method =>
                {
                    RunOnUiThread((() =>
                    {
                        if (method == null) return;
                        mOrderMng.AddPay(method);
                        OnPayOnce(method);
                    }));
                }
            };
            mDialogMicroPay.SetListener(method =>
            {
                RunOnUiThread((() =>
                {
                    if (method != null)
                    {
                        mOrderMng.AddPay(method);
                        OnPayOnce(method);
                    }
                    else
                    {
                        //刷新UI
                        RefreshUI();
                    }
                }));
            });
            mDialogMicroPay.Closed += (sender, args) => { this.Focus(); };
            mDialogMicroPay.ShowDialog();
            SelectPayItemByName("现金支付");
            SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
        }

        public void OnFacePayCallback(bool suc, string msg, string fToken, string buyerId)
        {
            if (!suc) return;
            if (mIsPaying) return;
            PayBsProxy.AutoEraseOnlyMobile(mOrder, "刷码支付");
            var money = mOrder.getUnpaidPrice();
            RunOnUiThread((() =>
            {
                SetPrice(DecimalUtils.Format(money));
                PostDelay((() =>
                {
                    if (isClosed) return;
                    if (mDialogMicroPay is { IsVisible: true })
                    {
                        mDialogMicroPay?.OnGetCode(fToken, true, buyerId);
                        mDialogMicroPay.mPayCode = fToken;
                    }
                }), 600);
                var m = new PayMethod("刷码支付", money, 0);
                PrePay(m, true);
            }));
        }

        /**
         * 点击会员余额或者积分
         */
        private void OnClickMemberContainer(float price, string intent)
        {
            Member orderMember = mOrder?.member;
            if (Global.sOfflineMode || (orderMember is { is_location_member: true }))
            {
                ToastWaring("离线/本地登录的会员禁止使用余额支付与积分支付");
                return;
            }

            var paLists = mOrder.pay_list.Where(method => method.type.Equals("支付")).ToList();
            if (!mOrder.isLogined() && paLists is { Count: > 0 })
            {
                this.AlertDialog("当前已经包含了支付项,若使用积分/余额支付,请先清除支付项");
                return;
            }

            price = mOrder.getUnpaidPrice();
            if (orderMember == null)
            {
                if (ShopConfigUtils.Get()
                        .AllowInputVipNoQueryVip())
                {
                    PayBsProxy.LoginMemberForFaceOrCode(this,
                        member =>
                        {
                            mOrder.loginMember(member);
                            price = mOrder.getUnpaidPrice();
                            RefreshUI();
                            ShowUnionDialog(price, member, null, intent);
                        });
                }
                else
                {
                    PayBsProxy.LoginMember(this, member =>
                    {
                        mOrder.loginMember(member);
                        price = mOrder.getUnpaidPrice();
                        RefreshUI();
                        ShowUnionDialog(price, member, null, intent);
                    });
                }
            }
            else if (ShopConfigUtils.Get()
                         .AllowInputVipNoQueryVip())
            {
                PayBsProxy.LoginMemberForFaceOrCode(this, member =>
                {
                    if (!member.Equale(orderMember))
                    {
                        ToastWaring("会员不一致，请重新扫描或刷脸");
                        return;
                    }

                    ShowUnionDialog(price, orderMember, null, intent);
                });
            }
            else
            {
                ShowUnionDialog(price, orderMember, null, intent);
            }
        }

        private void ShowUnionDialog(float price, Member member, ShoppingCard shoppingCard,
            string payName)
        {
            if (Global.sOfflineMode)
            {
                ToastWaring("离线模式下暂不支持该功能");
                return;
            }

            if (member != null && (member.cash_balance.Equals("*") || member.wallet.Equals("*") ||
                                   member.present_wallet.Equals("*")))
            {
                ToastWaring("禁止非开卡门店充值消费");
                return;
            }

            if (GlobalSetting.Get().CashierSetting.AutoEraseEnable && GlobalSetting.Get().CashierSetting.EraseOnlyCash)
            {
                var method = mOrder.GetPayByName("抹零");
                if (method != null && method.is_auto)
                {
                    price += method.price;
                    mOrder.RemovePay(method);
                    RefreshUI();
                }
            }

            if (member != null && DecimalUtils.Trim(member.cash_balance, 2) <= 0 &&
                (mOrder.ContainPay("余额支付")))
            {
                AddMemberPay();
                return;
            }

            var cardNo = "";
            var isInputVipNoQueryVip = true;
            if (member != null)
            {
                cardNo = member.getCardNo();
                isInputVipNoQueryVip = member.is_InputVipNoQueryVip;
            }

            mMemberAndShoppingCardPay?.Close();
            mMemberAndShoppingCardPay =
                new MemberAndShoppingCardPay(this, mOrder, cardNo, price, shoppingCard, payName, isHandInputNoQuery:
                    isInputVipNoQueryVip);
            mMemberAndShoppingCardPay.SetListener(method =>
            {
                mOrderMng.AddPay(method);
                OnPayOnce(method);
                RefreshUI();
            });
            mMemberAndShoppingCardPay.Closed += (sender, args) =>
            {
                var cur = ShopConfigUtils.Get().GetIsOnlyMemberPayApplyVipPirce();
                if (!cur) return;
                if (mOrder.ContainPay("余额支付") || mOrder.ContainPay("积分支付"))
                    return;
                mOrder.RemovePayByName("会员价优惠");
                mOrder.recountDiscountPrice();
                RefreshUI();
            };
            mMemberAndShoppingCardPay.ShowDialog();
            SelectPayItemByName("现金支付");
            SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            RefreshUI();
        }

        //登录或退出会员
        private void LoginMemberContainer()
        {
            if (mOrder.IsRefundOrder()) return;
            if (mOrder.isLogined())
            {
                mOrder.LogoutMenber();
                RefreshUI();
                return;
            }

            var payList = mOrder.pay_list.Where(method => method.type.Equals("支付")).ToList();
            if (payList.Count > 0)
            {
                this.AlertDialog("当前已经包含了支付项,若想要登录会员,请先清除支付项");
                return;
            }

            PayBsProxy.LoginMember(this, member =>
            {
                void Login()
                {
                    mOrder.loginMember(member);
                    if (IsShowVipCoupon())
                    {
                        PayBsProxy.MemberSelectCoupon(this, mOrder.member.getCardNo(), list =>
                        {
                            if (list.Count <= 0) return;
                            new MemberSelectCouponDialog(this, mOrder, list).ShowDialog();
                        });
                    }

                    RefreshUI();
                }

                var maxLoginTimes = ShopConfigUtils.Get().GetMaxMemberLoginTimes();
                if (StringExtensions.NotEmpty(maxLoginTimes))
                {
                    if (DecimalUtils.Trim(maxLoginTimes, 2) > member.getLoginTimes())
                    {
                        Login();
                    }
                    else
                    {
                        var overPsw = ShopConfigUtils.Get().GetOverMemberLoginTimesPsw();
                        if (StringExtensions.NotEmpty(overPsw))
                        {
                            new MemberOverLoginTimesPswDialog(Login, this).ShowDialog();
                        }
                        else
                        {
                            this.AlertDialog("超出会员当天登录限制最高次数");
                        }
                    }
                }
                else
                {
                    Login();
                }
            });
        }


        // 添加会员支付
        private void AddMemberPay()
        {
            var price = DecimalUtils.Trim(tvInputPrice.Text, 2);
            if (price <= 0) price = mOrder.getUnpaidPrice();
            mMemberAndShoppingCardPay?.Close();
            mMemberAndShoppingCardPay = new MemberAndShoppingCardPay(this, mOrder, "", price, null, "会员余额", isAddMemberPay: true);
            mMemberAndShoppingCardPay.SetListener(method =>
            {
                mOrderMng.AddPay(method);
                OnPayOnce(method);
            });
            mMemberAndShoppingCardPay.ShowDialog();
            SelectPayItemByName("现金支付");
            SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
            RefreshUI();
        }

        //整单议价
        private void SetOrderBargain()
        {
            if (mOrder.pay_list.Any(pay => pay.type.Equals("支付")))
            {
                ToastWaring("当前已有支付项禁止整单议价");
                return;
            }

            if (AuthManager.Get().unable("整单议价"))
            {
                var d = new ApplyForRightDialog(this, "整单议价");
                d.SetListener(param =>
                {
                    ShowOrderBargainDialog(DecimalUtils.Trim(param, 2));
                });
                d.ShowDialog();
                SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                RefreshUI();
                return;
            }

            var haved = !ShopConfigUtils.Get().GetDiscountRequiresPassword().Equals("");
            if (haved)
            {
                //刷卡权限
                if (ShopConfigUtils.Get().GetDiscountRequiresPasswordCard())
                {
                    BrushCardInputPswDialog mBrushCardInputPswDialog = new(this, "整单议价");
                    mBrushCardInputPswDialog.SetListing(isRight => { ShowOrderBargainDialog(); });
                    mBrushCardInputPswDialog.ShowDialog();
                }
                else
                {
                    OrderBargainPswDialog d = new(() => { ShowOrderBargainDialog(); }, this);
                    d.ShowDialog();
                }
            }
            else
            {
                ShowOrderBargainDialog();
            }

            RefreshUI();
            SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
        }

        public void ShowOrderBargainDialog(float limiting = 0)
        {
            if (mOrder.orderRealityPrice <= 0) mOrder.orderRealityPrice = mOrder.getTotalPrice();
            SetProBargainDialog bargainDialog =
                new SetProBargainDialog(mOrder.orderRealityPrice, null);
            bargainDialog.SetLimiting(limiting <= 0 ? AuthManager.Get().getMinBargainPrice() : limiting);
            bargainDialog.SetAction(f =>
            {
                if (isClosed) return;
                foreach (var item in mOrder.pro_list)
                {
                    item.PromotionId = string.Empty;
                    item.PromotionPlanNo = "";
                    item.RemoveAttachValue("tip");
                    item.DiscountRate = 1;
                    if (item.UseVipPrice())
                    {
                        item.CancelVipPrice();
                    }
                    else if (item.PromotionDiffPrice > 0)
                    {
                        item.PromotionDiffPrice = 0;
                    }
                    else if (item.PromotionStagedDiffPrice > 0)
                    {
                        item.PromotionStagedDiffPrice = 0;
                    }
                    else if (item.PromotionComboDiffPrice > 0)
                    {
                        item.PromotionComboDiffPrice = 0;
                    }
                    else if (item.PromotionSpecialComboDiffPrice > 0)
                    {
                        item.PromotionSpecialComboDiffPrice = 0;
                    }
                    else if (item.use_trade)
                    {
                        item.trade_price = 0;
                    }
                    else if (item.SecondSpecialPriceDiffPrice > 0)
                    {
                        item.SecondSpecialPriceDiffPrice = 0;
                    }
                    else if (item.IsGift)
                    {
                        item.IsGift = false;
                        item.GiftFrom = "";
                    }
                }

                mOrder.pay_list.Clear();
                var ratio = DecimalUtils.Trim((double)(f / mOrder.getTotalPrice()), 5); // 折扣比例
                foreach (var item in mOrder.pro_list)
                {
                    item.Price = DecimalUtils.Trim((double)(item.Price * ratio), 2);
                }

                if (Math.Abs(mOrder.getTotalPrice() - f) > 0.001)
                {
                    var s = f - mOrder.getTotalPrice();
                    // 最后一个菜品增加误差 防止出现 -0.01
                    var last = mOrder.pro_list.Last();
                    last.Price = DecimalUtils.Trim(
                        (DecimalUtils.Trim((double)last.GetTotalOriginalPrice(), 2) + (s)) / last.Num, 2);
                }

                Reporter.Get().TypeOrderBargining(
                    $"整单议价,单号{mOrder.getNo()},原订单金额：{DecimalUtils.Format(mOrder.orderRealityPrice)},议价金额：{DecimalExtensions.Format(f)}");
                mOrder.isSetOrderBargain = true;
            });
            bargainDialog.ShowDialog();
        }

        /**
         * 是否展示优惠券相关
         */
        public bool IsShowVipCoupon()
        {
            return GlobalSetting.Get().CommonSetting.IsShowVipCoupon;
        }

        private void SelectedThirdPartyPay()
        {
            if (tvInputPrice.Text.IsEmpty())
            {
                PayBsProxy.AutoEraseOnlyMobile(mOrder, "刷码支付");
                var orderPrice = mOrder.getUnpaidPrice();
                SetPrice(DecimalUtils.Format(orderPrice));
            }

            ShowMicroPayDialog(false, "TQ");
        }

        //v3版本采用,选择导购员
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
                tbSelectedSales.Text = staff.name + $"({PayShotCut.Get().SelectedScales})";
            }
        }


        private void OnClickClearPay(object sender, MouseButtonEventArgs e)
        {
            var item = ItemsControl.ContainerFromElement(lvPayList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) return;
            var myPayItem = item.DataContext;
            var payMethod = myPayItem as PayMethod;
            if (payMethod != null)
            {
                this.AlertDialog("确认移除" + payMethod.name + "吗?", () =>
                {
                    PayBsProxy.RemovePayMethod(this, mOrder, payMethod);
                    SetPrice(IsAutoFillSum ? DecimalUtils.Format(mOrder.getUnpaidPrice()) : "");
                    RefreshUI();
                    lvPayList.Items.Refresh();
                });
            }

            e.Handled = true;
        }

        //退货退款
        private void OnClickRefund()
        {
            if (mLock)
            {
                ToastWaring("请勿过快操作");
                return;
            }

            float priceTotal = 0;
            JsonArray pays = new JsonArray();
            JsonArray pros = new JsonArray();
            var hasCash = false;
            var mPayItems = mOrderMng.GetPays();

            foreach (var m in mPayItems.Where(pay => pay.price < 0))
            {
                priceTotal += -m.price;
                var payObj = new JsonObject();
                if (!string.IsNullOrEmpty(m.card_no)) payObj.Add("card_no", m.card_no);
                if (m.name.Contains("现金")) hasCash = true;
                payObj.Add("name", m.name);
                if (StringExtensions.NotEmpty(m.pay_no)) payObj.Add("pay_no", m.pay_no);
                payObj.Add("price", -m.price);
                payObj.Add("type", m.type);
                pays.Add(payObj);
            }

            OnlineOrder mOnlineOrder = DaoManager.Get().OnlineOrderLocalDao()
                .QueryOrderByNo(mOrder?.getNo());
            if (mOnlineOrder is { IsRefundOrder: true })
            {
                ToastWaring("该订单已经退过货或撤过单了，不能再次操作");
                return;
            }

            priceTotal = DecimalUtils.Trim((double)priceTotal, 2);
            if (priceTotal > 100000)
            {
                ToastWaring("退款金额过大，请确认后重试");
                return;
            }

            var mOrderPros = mOrderMng.GetPros();
            pros.AddRange(mOrderPros.Select(g =>
            {
                var pro = new JsonObject();
                pro.Add("amount", -g.Num);
                pro.Add("original_price", g.Price);
                pro.Add("price", g.Price);
                pro.Add("name", g.Name);
                pro.Add("proid", g.ProId);
                pro.Add("unit_name", g.UnitName);
                pro.Add("bar_code", g.Barcode);
                pro.Add("id", g.Id);
                pro.Add("style_id", "");
                return pro;
            }));

            var map = new Map<string, string> { { "prolist", pros.ToString() } };
            map.Put("no", mOrder.getNo());
            map.Add("test", "tester");
            map.Add("pay", pays.ToString());
            var url = ApiClient.REFUND;
            mLock = true;
            if (GlobalSetting.Get().CommonSetting.PracticeMode) return;
            HttpRequester.Post<RefundResult>(url, map, data =>
                {
                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        string refundNo = data.refund_no;
                        if (string.IsNullOrEmpty(refundNo)) refundNo = data.result?.no;
                        DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new[] { mOrder?.getNo() }, 1);
                        DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new[] { mOrder?.getNo() }, 1, refundNo);
                        Reporter.Get().put("退货退款", map.Get("prolist") ?? "");
                        PrintManager.Get().PrintOnlineOrderByNo(refundNo, false, true, mOrder.remark);
                        if (hasCash) CashBoxUtils.OpenCashBox();
                        this.IsEnabled = false;
                        ToastSuccess("退货退款成功");
                        mOrderMng.Clear();
                        if (IsTouchModel)
                        {
                            TouchScreenMainWindowDialog.mOrderPros.Clear();
                        }
                        else
                        {
                            TouchScreenMainWindowDialog.mOrderPros.Clear();
                        }

                        PostDelay(Close, 3000);
                    }
                    else
                    {
                        mLock = false;
                        ToastWaring(data.getErrMsg());
                    }
                }, msg =>
                {
                    mLock = false;
                    if (isClosed) return;
                    ToastWaring(msg);
                });
        }


        #region 属性

        /**
         * 小键盘输入监听
         */
        public void OnClickNum(string num)
        {
            textInput(num);
        }

        /**
         * 小键盘输入监听
         */
        public void OnClickDot()
        {
            textInput(".");
        }

        /**
         * 小键盘删除监听
         */
        public void OnClickBackspace()
        {
            BackSpace();
        }

        /**
         * 小键盘清空监听
         */
        public void OnClickFunctionButton()
        {
            ClearInput();
        }

        // 销售员上
        private void Up()
        {
            if (!Pop.IsOpen) return;
            var pos = lvSaleStaff.SelectedIndex;
            switch (pos)
            {
                case <= 0:
                    return;
                default:
                    pos--;
                    lvSaleStaff.SelectedIndex = pos;
                    OnAutoScrollToCurrentItem(lvSaleStaff, pos);
                    break;
            }
        }

        // 销售员下
        private void Down()
        {
            if (!Pop.IsOpen) return;
            var pos = lvSaleStaff.SelectedIndex;
            var count = lvSaleStaff.Items.Count;
            switch (pos)
            {
                case var p when p == count:
                    return;
                case var p when p < count:
                    pos++;
                    break;
            }

            lvSaleStaff.SelectedIndex = pos;

            OnAutoScrollToCurrentItem(lvSaleStaff, pos);
        }

        /// <summary>
        /// 自动滚动到指定ListBox的item位置
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="index"></param>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items == null || listBox.Items.Count <= index || index < 0)
                return;
            listBox.ScrollIntoView(listBox.Items[index]);
        }

        /**
         * 获取待输入价格
         */
        private string GetPrice()
        {
            return mInputTxt;
        }

        #endregion

        /**
         * 挂起订单
         */
        private void HangUp()
        {
            if (IsRefundOrder) return;
            var methods = mOrder.GetPayTypePayMethod();
            if (methods is { Count: > 0 })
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
                if (IsClosing)
                {
                    MAction?.Invoke("挂单");
                    Close();
                }
                else
                {
                    HangupOrderManager.Get().hangUp(mOrder);
                    mOrderMng.Clear();
                    Close();
                }
            }
        }

        /**
         * 获取最大输入价格
         */
        private float GetLimitPrice()
        {
            bool isCash = false;
            if (mCurPayItem != null)
            {
                var name = mCurPayItem.Name;
                isCash = name.Equals("现金支付") ||
                         (name.Equals("刷码支付") && GlobalSetting.Get().CashierSetting.DirectPayAfterCaughtCode);
                return mLimit = isCash ? float.MaxValue : mOrder.getUnpaidPrice();
            }

            return mLimit = float.MaxValue;
        }

        /**
         * 清空输入
         */
        public void ClearInput()
        {
            SetPrice("");
            mResetInput = true;
        }

        private string Format2(float value)
        {
            return DecimalUtils.Format(value);
        }

        /**
         * 自动抹零
         */
        private bool AutoFraction(string payMethod = "")
        {
            var hasFirstAutoErase = PayBsProxy.AutoErase(mOrder, payMethod);
            if (!hasFirstAutoErase) return false;

            if (!firstAutoErase) return true;

            firstAutoErase = false;
            return true;
        }

        public void SelectPayItemByName(string name)
        {
            foreach (var item in mListPayItem.Where(item => item.Name.Equals(name)))
            {
                SelectPayItem(item);
                break;
            }
        }

        /**
         * 预支付购物卡
         */
        private void PreShoppingCardPay(float price)
        {
            ShowUnionDialog(price, null, null, "购物卡");
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            var keyValue = e.Text;
            if (InputUtils.isDigit(keyValue) || keyValue.Equals("."))
            {
                textInput(keyValue);
            }

#if !DEBUG
            if (!keyValue.EqualsAnyOne(new[] { "z", "Z" }) || !IsClosing || !IsActive) return;
            ActionScanCode?.Invoke(keyValue);
            Close();
#endif
        }

        private void textInput(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            if (IsClosing && IsActive)
            {
                ActionScanCode?.Invoke(input);
                Close();
                return;
            }

            if (mResetInput)
            {
                SetPrice(input.Equals(".") ? "0." : input);
                mResetInput = false;
                return;
            }

            var length = mInputTxt.Length;
            if (length >= mMaxLength) return;
            var isDot = input.Equals(".");
            var hasDot = mInputTxt.Contains(".");

            if (hasDot)
            {
                //有小数点
                if (isDot) return;
                var indexOf = mInputTxt.IndexOf(".", StringComparison.Ordinal);
                if (length - indexOf > 2) return;
            }
            else
            {
                //没有有小数点
                if (isDot && length == 0)
                {
                    SetPrice("0.");
                    return;
                }
            }

            var s = mInputTxt + input;
            SetPrice(s);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.mOrder.RemoveDiscount();
            mScanGunHelper?.Cancel();
            QtUtils.Get().cancelFacePay();
            if (!TextUtils.isEmpty(GlobalSetting.Get().DeviceSetting.LedPort))
            {
                LedUtils.Get().Show(DecimalUtils.Format(mOrder.getRealPrice()), ShowType.Total);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Annotations.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override bool OnEscKeyDown()
        {
            this.Close();
            return true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (mOrder.isSetOrderBargain)
            {
                this.AlertDialog("是否移除整单议价", () =>
                {
                    foreach (var t in mOrder.pro_list)
                    {
                        t.Price = t.OriginalPrice;
                    }

                    mOrder.isSetOrderBargain = false;
                });
            }

            var pays = mOrder.GetPayTypePayMethod();
            if (pays is not { Count: > 0 } || IsRefundOrder) return;
            Reporter.Get().cancelPay(mOrder.getTotalPrice());
            e.Cancel = true;
            this.AlertDialog("已有支付款项，是否清空并返回", () =>
            {
                TaskManager.Get().Enqueue(
                    new RefundByOrderTask(mOrder, pays.ToArray()), result => { Close(); });
            });
        }

        /**
         * 展示快键键表
         */
        private static void ShowShortcutKeyTable()
        {
            new ShortcutKeyTableDialog(null).ShowDialog();
        }

        //设置会员存零
        private void SetMemberSaveChangPrice()
        {
            this.cbMemberSaveChangePrice.IsChecked = !this.cbMemberSaveChangePrice.IsChecked;
            SetUiChangePrice(DecimalUtils.Trim(mInputTxt, 2) - mOrder.getUnpaidPrice());
        }

        //是否自动打印小票
        private void IsPrintReceipt()
        {
            this.IsPrintReceive.IsChecked = this.cbIsPrintReceive.IsChecked =
                !(this.cbIsPrintReceive.IsChecked.GetValueOrDefault());
            this.mSetting.OrderFinishIsPrintReceive = this.cbIsPrintReceive.IsChecked.Value;
            OnPropertyChanged("OrderFinishIsPrintReceive");
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
