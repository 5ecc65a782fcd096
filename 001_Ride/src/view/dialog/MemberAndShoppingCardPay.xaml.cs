/*
 * Lets a cashier pay some or all of an order's unpaid amount from a member's cash wallet, from a
 * member's bonus points, or from a shopping card; the payName given to the constructor picks
 * which. A card number comes in by typing, by the on-screen keypad, or from the IC reader watcher.
 * OnClickQuery looks the number up through queued tasks, may ask for a password, and then stores
 * the result in mMember or mShoppingCard before calling RefreshUI. RefreshUI fills the info fields
 * and works out three things: the suggested amount, the gift deduction shown in crlReduce, and the
 * cap held in mLimitValue. Confirm checks the entered amount against these. It then either runs a
 * payment task or passes PayMethod objects to the listener from SetListener, and closes the
 * dialog. The time between keystrokes, kept in firstInputTime and newTime, is used to tell
 * hand-typed numbers apart from scanned ones.
 */
using HandyControl.Controls;
using Ride.hardware.reader;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.pay;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shoppingcard;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;

namespace Ride.view.dialog
{
    public partial class MemberAndShoppingCardPay : BaseDialog, KeyboardEventListener, ReaderWatcher
    {
        /// <summary>
        /// Member found by the last query and accepted through applyMember. It is null until then,
        /// and it is cleared again by a new query or by the clear key. Confirm and RefreshUI choose
        /// their member branch by testing it.
        /// </summary>
        public Member mMember;

        /// <summary>
        /// Card set by applyShoppingcard, or passed in through the constructor. When both this and
        /// mMember are null, RefreshUI shows the empty layout.
        /// </summary>
        public ShoppingCard mShoppingCard;
        /// <summary>
        /// Gift amount on a shopping card that Confirm reports as a separate gift PayMethod.
        /// RefreshUI sets it for a card and resets it to 0 when neither a card nor a member is set.
        /// </summary>
        public float mReducePrice = 0.0f;

        /// <summary>
        /// Taken once from the order in InitData. RefreshUI and OnClickFunctionButton read
        /// getUnpaidPrice again instead of using this copy.
        /// </summary>
        private float mUnPaidPrice; //订单未支付金额

        /// <summary>
        /// Stops a second submit while a payment task is running. It is cleared only when a task
        /// fails, because on success the dialog closes.
        /// </summary>
        protected bool mIsPaying = false;

        /// <summary>
        /// Receives every PayMethod produced by Confirm. For a shopping card with a gift deduction
        /// it is called twice: once for the gift part and once for the cash part.
        /// </summary>
        private Action<PayMethod> mActionSucceed;
        /// <summary>
        /// The order of this list sets the cycle that Up and Down follow between the input boxes.
        /// </summary>
        protected List<TextBox> mListTextBox;
        protected TextBox mCurTextBox;
        /// <summary>
        /// While true, the next typed character replaces the box content instead of being appended.
        /// SelectInputBox sets it back to true.
        /// </summary>
        protected bool mRestInput = true;
        /// <summary>
        /// Highest amount that may be typed or paid. In bonus mode it stays 0 until setBonusRate
        /// derives it from the member's points.
        /// </summary>
        protected float mLimitValue = 0.0f;
        /// <summary>
        /// When set, Confirm passes a PayMethod to the listener without running any payment task.
        /// </summary>
        protected bool PracticeMode = false; //练习模式
        /// <summary>
        /// Amount the caller asked for. RefreshUI lowers it to the unpaid amount; 0 means no amount
        /// was requested, and the limit is suggested instead.
        /// </summary>
        protected float inputPrice;

        /// <summary>
        /// Pay items from BsDataProvider, cut to the first two in InitData. Each one gets its own
        /// hotkey.
        /// </summary>
        protected List<PayItemModel> mListPayItem;
        protected PayItemModel mCurPayItem;

        private Order mOrder;

        /// <summary>
        /// Timestamp of the first character typed since the last reset. A value of 0 means nothing
        /// has been typed.
        /// </summary>
        private long firstInputTime;
        /// <summary>
        /// Timestamp taken when a query starts. It is compared with firstInputTime in
        /// IsHandInputNoQuery.
        /// </summary>
        private long newTime;

        /// <summary>
        /// Kept from the constructor. The intent lookup uses the same string.
        /// </summary>
        private string mPayName;
        private string Vip_no;
        /// <summary>
        /// Result of the timing check for the last shopping card query.
        /// </summary>
        private bool isInputNoQueryShoppingCard;
        /// <summary>
        /// From the cashier setting. When true, RefreshUI calls Confirm by itself once the
        /// suggested amount is complete.
        /// </summary>
        private bool NewPayDialog = false;
        /// <summary>
        /// When true, the member is never logged into the order, neither in RefreshUI nor in
        /// applyMember.
        /// </summary>
        private bool isAddMemberPay = false;
        /// <summary>
        /// Caller-supplied flag. It is copied to the member only on the first query made for a
        /// preset Vip_no.
        /// </summary>
        private bool isHandInputNoQuery;

        /// <summary>
        /// Intent codes. The is*Pay helpers compare intent against these.
        /// </summary>
        private const int INTENT_WALLET = 0;
        private const int INTENT_BONUS = 1;

        private const int INTENT_SHOPPING_CARD = 5;



        /// <summary>
        /// Decided once in the constructor and never changed afterwards; selecting a pay item does
        /// not change it.
        /// </summary>
        private int intent = INTENT_WALLET;

        /// <summary>
        /// Maps the pay name passed to the constructor onto an intent. The constructor falls back
        /// to the wallet intent when the lookup yields null.
        /// </summary>
        private static readonly Map<string, int> intentMap = new Map<string, int>
                 {
                         { "会员余额", INTENT_WALLET },
                         { "会员积分", INTENT_BONUS },
                         { "购物卡", INTENT_SHOPPING_CARD },
         };


        /// <summary>
        /// Only stores the arguments. InitData, RefreshUI and Confirm all dereference mOrder, so a
        /// real order must be passed even though the parameter defaults to null.
        /// </summary>
        public MemberAndShoppingCardPay(Window owner = null, Order order = null, string vip_no = null, float price = 0.0f, ShoppingCard shoppingCard = null, string payName = "", bool isAddMemberPay = false, bool isHandInputNoQuery = true) : base(owner)
        {
            mPayName = payName;
            inputPrice = price;
            this.isAddMemberPay = isAddMemberPay;
            Vip_no = vip_no;
            this.isHandInputNoQuery = isHandInputNoQuery;
            mOrder = order;
            mShoppingCard = shoppingCard;
            //默认会员余额
            intent = intentMap?.Get(payName) ?? INTENT_WALLET;
            // Loads the XAML elements such as etNo and etPayValue. The later steps of the dialog
            // use these elements.
            InitializeComponent();
        }

        /// <summary>
        /// Caches the unpaid amount and the starting limit, reads the practice and window settings,
        /// registers this dialog with the IC reader, and binds hotkeys to the handlers of this
        /// dialog.
        /// </summary>
        protected override void InitData()
        {
            mUnPaidPrice = mOrder.getUnpaidPrice();
            // Bonus payment has no limit until the conversion rate and a member are both known.
            if (intent == INTENT_BONUS)
            {
                mLimitValue = 0.0f;
            }
            else
            {
                mLimitValue = mUnPaidPrice;
            }

            PracticeMode = GlobalSetting.Get().CommonSetting.PracticeMode;
            NewPayDialog = GlobalSetting.Get().CashierSetting.NewSimplePayWindow;
            mListPayItem = new List<PayItemModel>(BsDataProvider.GetPayItemList());
            // Keeps at most the first two pay items, so hotkeys exist only for those.
            if (mListPayItem.Count > 2) mListPayItem.RemoveRange(2, mListPayItem.Count - 2);

            // Registers for reader callbacks (OnReadSuc and OnReadFail). OnClosed unregisters.
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning(); //打开M1读取卡，如果打开了就不会生效

            Map<Key, Action> map = new Map<Key, Action>();
            foreach (PayItemModel item in mListPayItem)
            {
                // The foreach variable is a new one on each pass, so each hotkey selects its own
                // item.
                map.Put(item.HotKey, () => SelectPayItem(item));
            }

            // etNo comes first, so Down moves from the number box to the amount box.
            mListTextBox = new List<TextBox> { etNo, etPayValue };
            map.Put(Key.F11, OnClickFunctionButton);
            map.Put(Key.Back, BackSpace);
            map.Put(Key.Return, OnClickConfirm);
            map.Put(Key.Up, Up);
            map.Put(Key.Down, Down);
            // Tab behaves like the Down arrow: it moves to the next box and wraps around.
            map.Put(Key.Tab, Down);
            map.Put(Key.F4, OnClickQuery);
            // Opens the shortcut table on the key configured in MainShotCut.
            map.Put(MainShotCut.Get().ShortcutKeyTable, ShowShortcutKeyTable);
            HotKeyManager.Get().Register(this, map);
            // This requires the pay item list to hold at least one entry.
            SelectPayItem(mListPayItem[0]); //默认选中余额支付

        }

        /// <summary>
        /// Sets the title by intent, connects the keypad, makes a mouse click select an input box,
        /// and focuses the number box. It ends with RefreshUI, so a card passed to the constructor
        /// is shown at once.
        /// </summary>
        public override void InitView()
        {

            // Only the wallet and bonus modes highlight a balance field in red.
            if (isWalletPay())
            {
                tvTitle.Text = "会员支付";
                fieldWallet.Foreground = Brushes.Red;
            }
            else if (isShoppingCardPay())
            {
                tvTitle.Text = "购物卡支付";
            }
            else if (isBonusPay())
            {
                tvTitle.Text = "积分支付";
                fieldIntegral.Foreground = Brushes.Red;
            }

            crlKeyboard.SetFnText("清空(F11)");
            crlKeyboard.SetListener(this);

            // One shared handler. It is attached only to the boxes in mListTextBox, so the cast to
            // TextBox holds.
            MouseButtonEventHandler mouseButtonEventHandler = delegate (object sender, MouseButtonEventArgs args)
            {
                SelectInputBox((TextBox)sender);
            };
            foreach (TextBox et in mListTextBox) //输入框绑定鼠标左键单击输入框激动事件
            {
                et.MouseLeftButtonDown += mouseButtonEventHandler;
            }
            // Starts in the number box so that the first keystrokes go into the card number.
            SelectInputBox(etNo);

            tvClose.MouseLeftButtonDown += delegate { Close(); };
            Query.MouseLeftButtonDown += delegate
            {
                OnClickQuery();
            };

            // With no member or card yet, this shows the empty layout and clears the amount box.
            RefreshUI();
        }

        /// <summary>
        /// Runs the automatic query for a preset vip number. In bonus mode it also requests the
        /// conversion rate. The rate response and the member query finish in either order;
        /// applyMember and setBonusRate each recompute the limit, so whichever finishes last gives
        /// the final value.
        /// </summary>
        protected override void AfterInit()
        {
            base.AfterInit();
            if (isBonusPay())
            {
                if (StringExtensions.NotEmpty(Vip_no))
                {
                    etNo.Text = Vip_no;
                    OnClickQuery();
                }
                // The shop id is the only parameter of the rate request.
                var map = Map("shopId", ShopConfigUtils.Get().GetShop().id);
                HttpRequester.Post<LorsaliaResult<Dictionary<string, string>>>(ApiClient.GET_BONUS_CONVERSION_RATE, map, (data) =>
                    {
                        if (data.IsSucceed())
                        {
                            // Reads the rate from the "rate" key. setBonusRate ignores rates of 0
                            // or less.
                            setBonusRate(data.data["rate"].ToFloat());
                        }
                        else
                        {
                            ToastWaring("获取积分兑换比率异常：" + data.getErrMsg());
                        }
                    }, (err) =>
                    {
                        ToastWaring("获取积分兑换比率异常：" + err);
                    });
            }
            // For wallet payment a preset number is queried at once. Shopping card mode never
            // queries automatically here.
            if (!isWalletPay()) return;
            if (!StringExtensions.NotEmpty(Vip_no)) return;
            etNo.Text = Vip_no;
            OnClickQuery();
        }

        /// <summary>
        /// When true, the next text input records firstInputTime. After that the flag is cleared
        /// until a shopping card query or the clear key resets it.
        /// </summary>
        private bool isFirstInputTime = true;
        /// <summary>
        /// Returns true when the average time per character is above 200 units of
        /// DateUtils.getTimeStamp. For example, 10 characters over a gap of 3000 give 300, so the
        /// number counts as hand-typed, while 10 characters over 100 give 10 and count as scanned.
        /// The division is integer division on long values.
        /// </summary>
        private bool IsHandInputNoQuery()
        {
            // Numbers that arrive without keystrokes, from the reader or from a preset, have no
            // start time and count as not hand-typed.
            if (firstInputTime == 0) return false;
            return (newTime - firstInputTime) / etNo.Text.Length > 200;
        }
        /// <summary>
        /// Makes sure the caller's isHandInputNoQuery flag is used only for the first member query
        /// of a preset number. Later queries use measured timing.
        /// </summary>
        private bool isFirstQueryMember = true;

        /// <summary>
        /// Border of an input box that is not selected. Set in SelectInputBox.
        /// </summary>
        protected SolidColorBrush BrushUnselect = new SolidColorBrush()
        {
            Color = Colors.LightGray
        };

        /// <summary>
        /// Border of the active input box.
        /// </summary>
        protected SolidColorBrush BrushSelect = new SolidColorBrush()
        {
            Color = Color.FromRgb(15, 125, 255)
        };

        /// <summary>
        /// Drops the current member and card and refreshes first, so stale details are hidden while
        /// the lookup runs. It then starts a member query or a shopping card query depending on
        /// intent. The results come back in task callbacks, which may open password dialogs before
        /// applying the result.
        /// </summary>
        private void OnClickQuery()
        {


            mMember = null;
            mShoppingCard = null;
            RefreshUI();

            //查询会员接口
            string no = etNo.Text;
            // An empty number only shows a warning; nothing is cleared apart from the step above.
            if (string.IsNullOrEmpty(no))
            {
                ToastWaring("卡号不能为空");
            }
            else
            {
                // The end point for IsHandInputNoQuery, taken when the query starts.
                newTime = DateUtils.getTimeStamp();
                if (isWalletPay() || isBonusPay())
                {
                    // The callback checks isClosed because the dialog may be closed before the
                    // lookup returns.
                    TaskManager.Get().Enqueue(new QueryMemberTask(no), (result) =>
                    {
                        if (isClosed) return;
                        if (result.IsSucceed)
                        {
                            Member member = result.Data;
                            // The first query of a preset vip number copies the caller's flag.
                            // Every other query uses measured timing.
                            if (isFirstQueryMember && StringExtensions.NotEmpty(Vip_no))
                            {
                                isFirstQueryMember = false;
                                member.is_InputVipNoQueryVip = isHandInputNoQuery;
                            }
                            else
                            {
                                member.is_InputVipNoQueryVip = IsHandInputNoQuery();
                            }
                            //会员登录次数
                            string maxLoginTime = ShopConfigUtils.Get().GetMaxMemberLoginTimes();
                            if (StringExtensions.NotEmpty(maxLoginTime))
                            {
                                // Below the limit the member is verified, if the setting asks for
                                // it, and applied. At or above the limit an override password must
                                // be configured.
                                if (DecimalUtils.Trim(maxLoginTime, 2) > member.getLoginTimes())
                                {
                                    //登录次数小于最大限制时  通过选项进入输入会员密码
                                    if (ShopConfigUtils.Get().GetCheckVipSmacode())
                                    {
                                        var msg = new InputDialog.MemberPsdDialog(this, member)
                                        {
                                            tvHint =
                                            {
                                                Text = "请输入会员密码或验证码"
                                            }
                                        };
                                        msg.SetAction((s) =>
                                        {
                                            // The member is applied only when the dialog reports
                                            // success.
                                            if (s) applyMember(member);
                                        });
                                        msg.ShowDialog();
                                    }
                                    else
                                    {
                                        applyMember(member);
                                    }
                                    // ShowDialog is modal, so these lines run after the password
                                    // dialog closes. If verification failed, mMember is still null
                                    // and RefreshUI shows the empty layout.
                                    SelectInputBox(etPayValue);
                                    RefreshUI();

                                }
                                else
                                {
                                    // Over the limit, the configured override password opens a
                                    // further dialog. Its action then runs the same verification
                                    // and apply steps as below the limit.
                                    var pwds = ShopConfigUtils.Get().GetOverMemberLoginTimesPsw();
                                    if (StringExtensions.NotEmpty(pwds))
                                    {
                                        //弹出输入密码框
                                        new InputDialog.MemberOverLoginTimesPswDialog(() =>
                                        {
                                            if (ShopConfigUtils.Get().GetCheckVipSmacode() && StringExtensions.NotEmpty(member.password))
                                            {
                                                var msg = new InputDialog.MemberPsdDialog(this, member)
                                                {
                                                    tvHint =
                                                    {
                                                        Text = "请输入会员密码或验证码"
                                                    }
                                                };
                                                msg.SetAction((s) =>
                                                {
                                                    if (s) applyMember(member);
                                                });
                                                msg.ShowDialog();

                                            }
                                            else
                                            {
                                                applyMember(member);
                                            }
                                            SelectInputBox(etPayValue);
                                            RefreshUI();
                                        },
                                            this).ShowDialog();


                                    }
                                    else
                                    {
                                        // No override password is configured, so the member is not
                                        // applied at all.
                                        this.AlertDialog("超出会员当天登录限制最高次数");
                                    }

                                }
                            }
                            else
                            {
                                //是否需要验证校验密码
                                if (ShopConfigUtils.Get().GetCheckVipSmacode() && StringExtensions.NotEmpty(member.password))
                                {
                                    //会员需要验证密码或验证码
                                    var msg = new InputDialog.MemberPsdDialog(this, member)
                                    {
                                        tvHint =
                               {
                                   Text = "请输入会员密码或验证码"
                               }
                                    };
                                    msg.SetAction((s) =>
                                    {
                                        if (s) applyMember(member);
                                    });
                                    msg.ShowDialog();

                                }
                                else
                                {
                                    applyMember(member);
                                }
                                SelectInputBox(etPayValue);
                                RefreshUI();
                            }
                        }
                        else
                        {
                            // A failed lookup clears the number and returns focus so the next
                            // swipe starts clean.
                            etNo.Clear();
                            SelectInputBox(etNo);
                            ToastWaring(result.ErrMsg);
                        }
                    });
                }
                else if (isShoppingCardPay())
                {
                    // Shopping card lookups are also timed. The result is used only when manual
                    // entry is not allowed.
                    isInputNoQueryShoppingCard = IsHandInputNoQuery();
                    // With manual entry not allowed, a hand-typed number is rejected before any
                    // request. Timing is reset so the next swipe measures fresh.
                    if (!ShopConfigUtils.Get().AllowInputShoppingCardManually()) //不允许手动输入购物卡号
                    {
                        if (isInputNoQueryShoppingCard)
                        {
                            etNo.Clear();
                            SelectInputBox(etNo);
                            ToastWaring("不允许手动输入的卡号查找购物卡");
                            isFirstInputTime = true;
                            return;
                        }
                    }
                    TaskManager.Get().Enqueue(new QueryShoppingCardTask(no), (result) =>
                    {
                        if (isClosed) return;
                        if (result.IsSucceed)
                        {
                            ShoppingCard shoppingCard = result.Data;
                            isFirstInputTime = true;
                            // Cards in pre-sale status are rejected before the password check.
                            if (shoppingCard.isPreSaleStatus())
                            {
                                ToastWaring("预售状态的购物卡不能直接使用，请先出售");
                                etNo.Clear();
                                SelectInputBox(etNo); //对重新刷卡进行处理
                                return;
                            }
                            //新增购物卡密码
                            String psw = shoppingCard.password;
                            // Verification happens only when the card has a password and the shop
                            // requires one.
                            if (!string.IsNullOrEmpty(psw) && ShopConfigUtils.Get().ShoppingCardPayNeedVerify())
                            {
                                var msg = new InputDialog.ShoppingCardPswDialog(this)
                                {
                                    tvHint =
                                    {
                                        Text = "请输入购物卡密码,卡号：" + shoppingCard.no
                                    }
                                };
                                // The action returns false on a mismatch without applying the
                                // card. It returns true only after the card has been applied and
                                // shown.
                                msg.SetAction((s) =>
                                {
                                    if (!s.Equals(psw)) return false;

                                    applyShoppingcard(shoppingCard);
                                    RefreshUI();
                                    return true;

                                });
                                msg.ShowDialog();
                            }
                            else
                            {
                                applyShoppingcard(shoppingCard);
                                RefreshUI();
                            }
                        }
                        else
                        {
                            etNo.Clear();
                            SelectInputBox(etNo); //对重新刷卡进行处理
                            ToastWaring(result.ErrMsg);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Reads the amount from etPayValue and checks it against the rules of the current mode.
        /// Wallet and bonus amounts go through payment tasks. Shopping card amounts are passed to
        /// the listener as unpaid PayMethods without any task. Only a successful payment path
        /// closes the dialog; failed checks leave it open with a warning.
        /// </summary>
        private void Confirm(bool next = false)
        {
            if (isClosed) return;

            Member member = mMember;
            ShoppingCard shoppingCard = mShoppingCard;

            float cashpay = 0;
            float presentWalletPay = 0;
            // Both values start as the typed amount. For a member with a shown gift deduction,
            // price later also includes the gift part.
            float price = cashpay = DecimalUtils.Trim(etPayValue.Text);
            if (member != null)
            {
                // A "*" balance blocks payment before any other check.
                if (member.wallet.Equals("*") || member.cash_balance.Equals("*") || member.present_wallet.Equals("*"))
                {
                    ToastWaring("禁止非开卡门店充值消费");
                    return;
                }
                // Adds the gift deduction shown in giftOfMoney. For example, typed 30 with gift 10
                // gives price 40, cashpay 30 and presentWalletPay 10.
                if (crlReduce.Visibility == Visibility.Visible && giftOfMoney.Text.NotEmpty())
                {
                    var t = price;
                    price = t + (presentWalletPay = DecimalUtils.Trim(giftOfMoney.Text));
                }

                // When the member has no cash balance left, a second gift-balance payment in the
                // current order's pay list is refused.
                if (DecimalUtils.Trim(member.cash_balance) <= 0.0f) //如果会员只有赠送余额 则不管赠送余额优先与否都不允许二次使用赠送余额支付
                {
                    //检查支付列表有无【会员赠送余额支付】
                    var list = OrderManager.Get().GetPays();
                    if (list.Any(p => p.Name.Equals("会员赠送余额支付")))
                    {
                        ToastWaring("会员赠送余额不允许二次支付");
                        return;
                    }
                }
                // The 0.001 margin absorbs float rounding. This check covers every member mode
                // before the mode-specific checks.
                if (price - mUnPaidPrice > 0.001)
                {
                    ToastWaring("支付金额不能大于未付金额");
                    ClearAndSelectetPayValue();
                }
                else if (isWalletPay()) //余额
                {
                    if (mIsPaying) return;
                    // The full price, including any gift part, is compared with member.wallet.
                    if (price - DecimalUtils.Trim(member.wallet) > 0.001) //判断是否能够支付
                    {
                        ClearAndSelectetPayValue();
                        ToastWaring("会员余额不足");
                    }
                    else
                    {
                        mIsPaying = true;
                        // The recorded amount equals cashpay plus presentWalletPay, which is the
                        // same as price.
                        var cashpayMethod = new PayMethod("余额支付", DecimalUtils.Trim(cashpay + presentWalletPay), 0);
                        var vipNo = member.vip_no;

                        // In practice mode mIsPaying stays set, but the dialog closes straight
                        // away.
                        if (PracticeMode) //测试，跳过支付
                        {
                            cashpayMethod.card_no = vipNo;
                            mActionSucceed?.Invoke(cashpayMethod);
                            Close();
                            return;
                        }
                        // The task receives the total price and the gift part separately.
                        TaskManager.Get().Enqueue(new MemberPayTask(vipNo, mOrder.getNo(), price, presentWalletPay), (result) =>
                        {
                            if (result.IsSucceed)
                            {
                                // Splits the charge on the order. For example, price 40 with gift
                                // 10 records 10 from the gift balance and 30 from the cash
                                // balance.
                                mOrder.now_deduct_present_wallet = presentWalletPay;
                                mOrder.now_deduct_cash_balance = price - presentWalletPay;

                                // Lowers the cached wallet by the full price and keeps two
                                // decimals.
                                member.wallet = DecimalUtils.Trim2Str(DecimalUtils.Trim(member.wallet) - price, 2);

                                cashpayMethod.card_no = vipNo;
                                cashpayMethod.pay_no = result.Data.pay_no;
                                mActionSucceed?.Invoke(cashpayMethod);
                                Close();
                            }
                            else
                            {
                                // A failure resets mIsPaying, so the cashier can try again.
                                ToastWaring(result.ErrMsg);
                                mIsPaying = false;
                            }
                        });
                    }
                }
                else if (isBonusPay()) //积分
                {
                    if (mIsPaying) return;
                    // Practice mode builds a bonus PayMethod with 0 bonus and no task. It does not
                    // set mIsPaying.
                    if (PracticeMode) //测试，跳过支付
                    {
                        PayMethod payMethod = PayMethod.newBonusPayMethod(new BonusPayOrder()
                        {
                            price = price.Format(),
                            vip_no = member.getCardNo(),
                            no = "",
                            biz_no = mOrder.getNo(),
                            bonus = "0"
                        });

                        mActionSucceed?.Invoke(payMethod);
                        Close();
                        return;
                    }
                    mIsPaying = true;

                    // The task is keyed by the order number and the member card number. The
                    // returned BonusPayOrder becomes the PayMethod.
                    TaskManager.Get().Enqueue(new BonusPayTask(mOrder.getNo(), member.getCardNo(), price, ""), (result) =>
                    {
                        if (result.IsSucceed)
                        {
                            BonusPayOrder payOrder = result.Data;
                            PayMethod payMethod = PayMethod.newBonusPayMethod(payOrder);

                            // Updates the member's points from the remaining amount reported by
                            // the server.
                            member.bonus = DecimalUtils.Trim(payOrder.left_amount.ToFloat());

                            mActionSucceed?.Invoke(payMethod);
                            Close();
                        }
                        else
                        {
                            ToastWaring(result.ErrMsg);
                            mIsPaying = false;
                        }
                    });
                }
            }
            else if (shoppingCard != null) //购物卡
            {
                if (mIsPaying) return;
                // For a card, the limit is the unpaid amount minus any gift deduction, and there
                // is no rounding margin here.
                if (price > mLimitValue)
                {
                    ToastWaring("错误的金额");
                    ClearAndSelectetPayValue();
                    return;
                }

                // getPrice is the card's cash balance, which is the same value RefreshUI shows as
                // BalanceOfCash.
                if (price > shoppingCard.getPrice())
                {
                    ClearAndSelectetPayValue();
                    ToastWaring("购物卡余额不足");
                }
                else
                {
                    //检查购物卡是否已使用
                    foreach (var payMethod in mOrder.pay_list.Where(payMethod => payMethod.isShoppingCard() && payMethod.card_no.Equals(mShoppingCard.no)))
                    {
                        ToastWaring("购物卡：" + payMethod.card_no + "已使用");
                        return;
                    }

                    mIsPaying = true;
                    // The gift PayMethod is reported before the cash one. Both are marked unpaid
                    // because no payment task runs here.
                    if (mReducePrice > 0)
                    {

                        PayMethod _payMethod = new PayMethod("购物卡赠送金", DecimalUtils.Trim(mReducePrice), 0)
                        {
                            card_no = mShoppingCard.no,
                            paid = false
                        };
                        mActionSucceed?.Invoke(_payMethod);
                    }
                    // An amount of 0 produces only the gift PayMethod, which happens when the gift
                    // covers the whole charge.
                    if (price > 0)
                    {
                        PayMethod payMethod = new PayMethod("购物卡", price, 0)
                        {
                            card_no = mShoppingCard.no,
                            paid = false
                        };
                        mActionSucceed?.Invoke(payMethod);
                    }

                    Close();
                }
            }
        }

        /// <summary>
        /// Shows the current member or card and works out the suggested amount, mLimitValue and any
        /// gift deduction. When the balance is too low it may show a recharge prompt, and when
        /// NewPayDialog is on it may call Confirm. It runs after each query, apply and clear, and
        /// from setBonusRate, so whatever it computes replaces earlier values.
        /// </summary>
        private void RefreshUI()
        {
            var member = mMember;
            var shoppingCard = mShoppingCard;
            var cardNo = "";
            var name = "";
            var bankDesc = "";
            var bt_no = "";
            var tel = "";
            var wallet = "";
            var bonus = "";
            var state = "";
            if (member != null) //至少选择了一种卡
            {
                // The member is logged into the order again on every refresh, unless this is an
                // add-member payment.
                if (!isAddMemberPay) mOrder.loginMember(member);
                cardNo = member.getCardNo();
                name = member.name;
                tel = Utils.GetMaskTel(member.tel);
                string cashBalance = member.cash_balance ?? "";
                // A "*" balance is shown as it is; any other value is formatted.
                wallet = (cashBalance.Equals("*")) ? "*" : DecimalUtils.Format(cashBalance);
                bonus = DecimalUtils.Format(member.bonus);
                bt_no = cardNo;//1条码查找会员输出cardNo   2刷会员卡（IC，磁条）输出为新实体卡号（SN）

                etNo.Text = cardNo;
                No.Visibility = Visibility.Collapsed;
                fieldNo.Visibility = Visibility.Visible;
                fieldNo.FieldValue = cardNo;
                fieldName.FieldValue = name;
                fieldExpireTime.FieldValue = bankDesc;
                fieldIDCard.FieldValue = member.bt_no;
                fieldState.FieldValue = state;
                fieldTel.Visibility = Visibility.Visible;
                fieldTel.FieldValue = tel;
                fieldWallet.Visibility = Visibility.Visible;
                fieldWallet.FieldValue = wallet + "";
                BalanceOfGift.Visibility = Visibility.Visible;
                BalanceOfGift.FieldValue = (member.present_wallet.Equals("*")) ? "*" : DecimalUtils.Format(member.present_wallet); ;
                fieldIntegral.Visibility = Visibility.Visible;
                fieldIntegral.FieldValue = bonus + "";

                //会员金额操作，首先是余额，余额不足则使用赠送余额

                float orderUnPaidPrice;
                // unPaidPrice may be lowered below; orderUnPaidPrice keeps the full amount as the
                // base for the rate calculations.
                float unPaidPrice = orderUnPaidPrice = mOrder.getUnpaidPrice(); //订单未支付金额

                // This changes the field itself, so a requested amount stays capped for later
                // refreshes.
                if (inputPrice > unPaidPrice)
                {
                    inputPrice = unPaidPrice;
                }

                if (isWalletPay()) //余额
                {
                    // When this setting is on, the gift balance is used before the cash balance.
                    bool IsMemberFirstDeductWallet = ShopConfigUtils.Get().IsMemberFirstDeductWallet();//首先赠送余额

                    float member_present_wallet = member.getPresentWallet();
                    if (IsMemberFirstDeductWallet)
                    {
                        float memberRate = ShopConfigUtils.Get().GetMemberHandselReduceRate();//会员抵扣赠送金比例
                        // Taken only when the cash wallet cannot cover the unpaid amount and the
                        // member has some gift balance.
                        if (DecimalUtils.Trim(wallet) < unPaidPrice && member_present_wallet > 0)//赠送余额优先，无论实际使用现金余额多少，
                                                                                           //只要会员赠送金余额大于0且抵扣赠送金比例大于0都可以优惠
                        {
                            ///因首先使用赠送余额 所以余额不够时 限制支付金额为 订单金额减去会员现金余额，
                            ///当赠送余额 大于 折扣抵扣金额优惠 则使用折扣抵扣金额优惠 
                            ///其次余额      使用订单金额减去折扣抵扣金额优惠 
                            mLimitValue = unPaidPrice = unPaidPrice - DecimalUtils.Trim(wallet);
                            if (mLimitValue < 0) mLimitValue = 0;


                            // The rate is applied to the full unpaid amount, then capped twice.
                            // For example, 100 × 0.5 = 50 is capped to 30 by the next check and
                            // then to a gift balance of 20.
                            float reducePrice = orderUnPaidPrice * memberRate;

                            if (reducePrice > 0 && unPaidPrice > 0)//如果可优惠且订单金额大于0 
                            {
                                if (reducePrice > unPaidPrice) //赠送余额抵扣上限
                                {
                                    reducePrice = unPaidPrice;
                                }

                                crlReduce.Visibility = Visibility.Visible;
                                reducePrice = (member_present_wallet >= reducePrice) ? reducePrice : member_present_wallet;

                                if (mLimitValue < 0) mLimitValue = 0;
                                giftOfMoney.Text = DecimalUtils.Format(reducePrice);
                                // The amount box shows the whole cash wallet, and the gift part is
                                // shown separately in giftOfMoney.
                                SetPrice(wallet);

                                // Auto-confirms only when gift plus wallet equals unPaidPrice
                                // within 0.001, with unPaidPrice as reassigned above. Otherwise it
                                // takes the shortfall path.
                                if (Math.Abs(DecimalUtils.Trim(reducePrice) + DecimalUtils.Trim(wallet) - unPaidPrice) < 0.001)
                                {
                                    if (NewPayDialog) Confirm();
                                }
                                else
                                {
                                    // Runs the prompt on the UI thread. If recharge prompts are
                                    // switched off, or the cashier declines, the amount box is set
                                    // to the wallet and a warning shows what is left.
                                    RunOnUiThread(() =>
                                    {
                                        if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp)
                                        {
                                            this.AlertDialog("用户会员余额不足，是否前往充值", () =>
                                            {
                                                new MemberRechargeDialog(this, member).ShowDialog();//充值
                                                // After recharging, the caller's vip number is
                                                // queried again so the new balance is loaded.
                                                etNo.Text = Vip_no;
                                                OnClickQuery();

                                            }, () =>
                                            {
                                                SetPrice(wallet);
                                                ToastWaring($"会员余额只剩余{wallet}");
                                            });
                                        }
                                        else
                                        {
                                            SetPrice(wallet);
                                            ToastWaring($"会员余额只剩余{wallet}");
                                        }
                                    });
                                }
                                // Returning here skips the rest of RefreshUI, which has nothing
                                // more for a member in wallet mode.
                                return;//跳出执行 后续具有相同操作
                            }
                        }

                        // 基础操作 上述判断都不满足时所做操作
                        crlReduce.Visibility = Visibility.Collapsed;

                        // Without a gift deduction, a requested amount above the cash wallet leads
                        // to the shortfall prompt.
                        if (inputPrice > DecimalUtils.Trim(wallet)) //余额不足
                        {
                            RunOnUiThread(() =>
                            {
                                if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp)
                                {
                                    this.AlertDialog("用户会员余额不足，是否前往充值", () =>
                                    {
                                        new MemberRechargeDialog(this, member).ShowDialog();//充值
                                        etNo.Text = Vip_no;
                                        OnClickQuery();
                                    }, () =>
                                    {

                                        SetPrice(wallet);
                                        ToastWaring($"会员余额只剩余{wallet}");
                                    });
                                }
                                else
                                {

                                    SetPrice(wallet);
                                    ToastWaring($"会员余额只剩余{wallet}");
                                }
                            });

                        }
                        else
                        {
                            // Suggests the requested amount, or the limit when none was requested.
                            // It auto-confirms when that covers the whole unpaid amount.
                            float y = inputPrice > 0 ? inputPrice : mLimitValue;
                            SetPrice(DecimalUtils.Format(y));
                            if (y >= mOrder.getUnpaidPrice() && NewPayDialog) Confirm();
                        }
                    }
                    else //基础操作
                    {
                        // With this setting off, the gift deduction is the unpaid amount times the
                        // rate, capped by the gift balance. For example, 100 × 0.1 = 10 with a
                        // gift balance of 5 gives 5, a limit of 95, and amount 95 if the wallet
                        // covers it; Confirm then adds the 5 to reach 100.
                        float memberRate = ShopConfigUtils.Get().GetMemberHandselReduceRate();
                        float reducePrice = unPaidPrice * memberRate;
                        if (reducePrice > member_present_wallet) reducePrice = member_present_wallet;
                        if (reducePrice > 0)
                        {
                            crlReduce.Visibility = Visibility.Visible;

                            // The gift covers everything: the limit becomes 0, the gift box shows
                            // the whole unpaid amount, and the cash amount is 0.00.
                            if (reducePrice >= unPaidPrice)
                            {
                                mLimitValue = unPaidPrice - DecimalUtils.Trim(reducePrice);
                                if (mLimitValue < 0) mLimitValue = 0;
                                giftOfMoney.Text = DecimalUtils.Format(unPaidPrice);
                                SetPrice("0.00");
                                if (NewPayDialog) Confirm();
                            }
                            else
                            {
                                mLimitValue = unPaidPrice - reducePrice; if (mLimitValue < 0) mLimitValue = 0;
                                giftOfMoney.Text = DecimalUtils.Format(reducePrice);
                                if (DecimalUtils.Trim(wallet) >= mLimitValue)
                                {
                                    SetPrice(mLimitValue.Format());
                                    if (NewPayDialog) Confirm();
                                }
                                else
                                {
                                    RunOnUiThread(() =>
                                    {
                                        if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp)
                                        {
                                            this.AlertDialog("用户会员余额不足，是否前往充值", () =>
                                            {
                                                new MemberRechargeDialog(this, member).ShowDialog();//充值
                                                etNo.Text = Vip_no;
                                                OnClickQuery();
                                            }, () =>
                                            {

                                                SetPrice(wallet);
                                                ToastWaring($"会员余额只剩余{wallet}");
                                            });
                                        }
                                        else
                                        {

                                            SetPrice(wallet);
                                            ToastWaring($"会员余额只剩余{wallet}");
                                        }
                                    });

                                }
                            }
                        }
                        else
                        {
                            // No gift deduction is possible here, so only the requested amount is
                            // checked against the cash wallet.
                            if (inputPrice > DecimalUtils.Trim(wallet))//余额不足
                            {
                                RunOnUiThread(() =>
                                {
                                    if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp)
                                    {
                                        this.AlertDialog("用户会员余额不足，是否前往充值", () =>
                                        {
                                            new MemberRechargeDialog(this, member).ShowDialog();//充值
                                            etNo.Text = Vip_no;
                                            OnClickQuery();
                                        }, () =>
                                        {

                                            SetPrice(wallet);
                                            ToastWaring($"会员余额只剩余{wallet}");
                                        });
                                    }
                                    else
                                    {

                                        SetPrice(wallet);
                                        ToastWaring($"会员余额只剩余{wallet}");
                                    }
                                });
                            }
                            else
                            {
                                SetPrice(inputPrice.Format());
                                if (NewPayDialog) Confirm();
                            }
                        }
                    }

                }

                // The bonus amount is the smaller of the requested amount (or the limit, when no
                // amount was requested) and the unpaid amount times the shop's bonus rate. For
                // example, unpaid 200 × 0.1 = 20 with a limit of 50 and no request gives 20.
                if (isBonusPay())
                {
                    float memberRate = ShopConfigUtils.Get().GetMemberBounsPayReduceRate(); //会员积分可抵扣订单金额比例
                    float reducePrice = orderUnPaidPrice * memberRate;
                    if (inputPrice > 0 && inputPrice <= mLimitValue)
                    {
                        SetPrice(inputPrice > reducePrice ? DecimalUtils.Format(reducePrice) : DecimalUtils.Format(inputPrice));
                    }
                    else
                    {
                        SetPrice(mLimitValue > reducePrice ? DecimalUtils.Format(reducePrice) : DecimalUtils.Format(mLimitValue));
                    }
                }

            }

            // Shopping card branch: it shows the card and derives the gift deduction and limit
            // from the card's gift balance and the order's products.
            if (shoppingCard != null)
            {
                cardNo = shoppingCard.no;
                name = shoppingCard.name;
                state = shoppingCard.sale_status;
                bankDesc = shoppingCard.end_time;
                // wallet holds the card's cash balance and bonus holds its gift balance. The
                // shortfall checks below use wallet.
                wallet = DecimalUtils.Format(shoppingCard.getPrice());
                bonus = DecimalUtils.Format(shoppingCard.getGiftPrice());

                etNo.Text = shoppingCard.no;
                No.Visibility = Visibility.Collapsed;
                ShoppingCardNumber.Visibility = Visibility.Visible;
                ShoppingCardNumber.FieldValue = cardNo;
                fieldName.FieldValue = name;
                fieldExpireTime.FieldValue = bankDesc;
                fieldIDCard.FieldValue = bt_no;
                fieldState.FieldValue = state;
                BalanceOfCash.Visibility = Visibility.Visible;
                BalanceOfCash.FieldValue = wallet + "";
                BalanceOfGift.Visibility = Visibility.Visible;
                BalanceOfGift.FieldValue = bonus + "";


                // The card's gift balance caps the deduction.
                float IntegralValue = mShoppingCard.getGiftPrice();
                var allowShoppingCardHandsel = ShopConfigUtils.Get().AllowShoppingCardHandsel();//是否允许购物卡赠送
                float giveValue = ShopConfigUtils.Get().GetHandselReduceRate();//赠送金抵扣优惠比例
                // The gift deduction applies only when the shop allows it, the card has a gift
                // balance and the rate is positive.
                if (allowShoppingCardHandsel && IntegralValue > 0 && giveValue > 0)
                {
                    //可参与赠送金抵扣的商品金额
                    bool allPro = ShopConfigUtils.Get().HandselAllPro();
                    // The eligible amount includes every product when HandselAllPro is set, and
                    // otherwise only products without discounts.
                    float proPrice = mOrder.pro_list.Where(pro => allPro || !pro.HasDiscounts()).Sum(pro => pro.GetRealPrice());
                    // For example, an eligible 200 × 0.1 = 20, capped by a gift balance of 15,
                    // gives 15. With unpaid 100 the limit becomes 85. A deduction at or above the
                    // unpaid amount, compared to two decimals, is cut to the unpaid amount.
                    float reducePrice = DecimalUtils.Trim(proPrice * giveValue);
                    if (reducePrice > IntegralValue) reducePrice = IntegralValue;
                    if (DecimalUtils.Diff(reducePrice, mUnPaidPrice, 2) >= 0) reducePrice = mUnPaidPrice;
                    mReducePrice = reducePrice;
                    mLimitValue = DecimalUtils.Trim(mUnPaidPrice - reducePrice);
                    if (mLimitValue < 0) mLimitValue = 0;
                    if (reducePrice > 0)
                    {
                        // With principal first, the full unpaid amount may be paid from cash. The
                        // gift covers only the part of the requested amount that exceeds the cash
                        // balance. For example, requested 100, cash 80 and deduction 15 give
                        // amount 80, a gift of 15 and a limit of 85.
                        if (ShopConfigUtils.Get().GetShoppingCardUsesPrincipalFirst()) //优先使用本金
                        {
                            mLimitValue = mUnPaidPrice;
                            mReducePrice = 0;
                            if (inputPrice > DecimalUtils.Trim(wallet))
                            {
                                SetPrice(wallet);
                                float remain = inputPrice - DecimalUtils.Trim(wallet);
                                crlReduce.Visibility = Visibility.Visible;
                                mReducePrice = DecimalUtils.Trim(remain <= reducePrice ? remain : reducePrice);
                                giftOfMoney.Text = DecimalUtils.Format(mReducePrice);
                                mLimitValue = DecimalUtils.Trim(mUnPaidPrice - mReducePrice);
                            }
                            else
                            {
                                // When the cash balance covers the request, no gift is used and
                                // the amount is the requested one.
                                SetPrice(inputPrice <= DecimalUtils.Trim(wallet) ? DecimalUtils.Format(inputPrice) : wallet);
                            }
                        }
                        else
                        {
                            // With gift first, the deduction is always shown. The cash amount is
                            // the request when it fits under the limit, and otherwise the limit
                            // itself; either is checked against the cash balance.
                            crlReduce.Visibility = Visibility.Visible;
                            giftOfMoney.Text = DecimalUtils.Format(reducePrice);
                            if (mLimitValue >= inputPrice)
                            {
                                if (inputPrice > DecimalUtils.Trim(wallet))
                                {
                                    RunOnUiThread(() =>
                                    {
                                        if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp) //是否前往充值
                                        {
                                            this.AlertDialog("购物卡余额不足，是否前往充值", () =>
                                            {
                                                new ShoppingCardRechargeDialog(this, shoppingCard).ShowDialog();//充值
                                                etNo.Text = cardNo;
                                                OnClickQuery();

                                            }, () =>
                                            {
                                                SetPrice(wallet);
                                                ToastWaring($"购物卡余额只剩余{wallet}");
                                            });
                                        }
                                        else
                                        {
                                            SetPrice(wallet);
                                            ToastWaring($"购物卡余额只剩余{wallet}");
                                        }
                                    });

                                }
                                else
                                {
                                    SetPrice(DecimalUtils.Format(inputPrice));
                                }
                            }
                            else
                            {
                                if (mLimitValue > DecimalUtils.Trim(wallet))
                                {
                                    RunOnUiThread(() =>
                                    {
                                        if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp)
                                        {
                                            this.AlertDialog("购物卡余额不足，是否前往充值", () =>
                                            {
                                                new ShoppingCardRechargeDialog(this, shoppingCard).ShowDialog();//充值
                                                etNo.Text = cardNo;
                                                OnClickQuery();

                                            }, () =>
                                            {

                                                SetPrice(wallet);
                                                ToastWaring($"购物卡余额只剩余{wallet}");
                                            });
                                        }
                                        else
                                        {

                                            SetPrice(wallet);
                                            ToastWaring($"购物卡余额只剩余{wallet}");
                                        }
                                    });

                                }
                                else
                                {
                                    SetPrice(DecimalUtils.Format(mLimitValue));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No gift deduction: only the cash balance limits the amount.
                    crlReduce.Visibility = Visibility.Collapsed;

                    // Here a requested amount equal to the cash balance also leads to the
                    // shortfall prompt.
                    if (inputPrice > 0)
                    {
                        if (inputPrice >= DecimalUtils.Trim(wallet))
                        {
                            RunOnUiThread(() =>
                            {
                                if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp)
                                {
                                    this.AlertDialog("购物卡余额不足，是否前往充值", () =>
                                    {
                                        new ShoppingCardRechargeDialog(this, shoppingCard).ShowDialog();//充值
                                        etNo.Text = cardNo;
                                        OnClickQuery();

                                    }, () =>
                                    {

                                        SetPrice(wallet);
                                        ToastWaring($"购物卡余额只剩余{wallet}");
                                    });
                                }
                                else
                                {

                                    SetPrice(wallet);
                                    ToastWaring($"购物卡余额只剩余{wallet}");
                                }
                            });


                        }
                        else
                        {
                            SetPrice(DecimalUtils.Format(inputPrice > 0 ? inputPrice : mLimitValue));
                        }
                    }
                    else
                    {
                        // With no requested amount, the limit returns to the order's unpaid
                        // amount. It is suggested only if the cash balance is strictly greater.
                        mLimitValue = mOrder.getUnpaidPrice();
                        if (DecimalUtils.Trim(wallet) > mLimitValue)
                        {
                            SetPrice(DecimalUtils.Format(mLimitValue));
                        }
                        else
                        {
                            RunOnUiThread(() =>
                            {
                                if (GlobalSetting.Get().CashierSetting.IsHintGoToTopUp)
                                {
                                    this.AlertDialog("购物卡余额不足，是否前往充值", () =>
                                    {
                                        new ShoppingCardRechargeDialog(this, shoppingCard).ShowDialog();//充值
                                        etNo.Text = cardNo;
                                        OnClickQuery();

                                    }, () =>
                                    {

                                        SetPrice(wallet);
                                        ToastWaring($"购物卡余额只剩余{wallet}");
                                    });
                                }
                                else
                                {

                                    SetPrice(wallet);
                                    ToastWaring($"购物卡余额只剩余{wallet}");
                                }
                            });
                        }
                    }
                }
            }
            // With nothing applied, the gift amount is reset, the amount box is cleared and all
            // detail fields are hidden. mLimitValue is not changed here.
            if (member == null && shoppingCard == null)
            {
                mReducePrice = 0.0f;
                etPayValue.Clear();
                No.Visibility = Visibility.Visible;
                fieldName.FieldValue = "";
                fieldExpireTime.FieldValue = "";
                fieldIDCard.FieldValue = "";
                fieldState.FieldValue = "";
                fieldNo.Visibility = Visibility.Collapsed;

                ShoppingCardNumber.Visibility = Visibility.Collapsed;
                fieldTel.Visibility = Visibility.Collapsed;
                fieldWallet.Visibility = Visibility.Collapsed;
                fieldIntegral.Visibility = Visibility.Collapsed;
                BalanceOfCash.Visibility = Visibility.Collapsed;
                BalanceOfGift.Visibility = Visibility.Collapsed;
                crlReduce.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Writes only the amount box; limits and gift values are left as they are.
        /// </summary>
        private void SetPrice(string price)
        {
            etPayValue.Text = price;
        }

        /// <summary>
        /// Must be set before a payment completes, because results are passed through a
        /// null-conditional call and are dropped when no listener is set.
        /// </summary>
        public void SetListener(Action<PayMethod> action)
        {
            mActionSucceed = action;
        }
        /// <summary>
        /// 清空并获取输入金额框焦点
        /// </summary>
        private void ClearAndSelectetPayValue()
        {
            etPayValue.Clear();
            SelectInputBox(etPayValue);
        }

        /// <summary>
        /// Highlights the chosen box, makes it the target of Append and BackSpace, and sets
        /// mRestInput so the next character replaces its text.
        /// </summary>
        protected void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            foreach (TextBox t in mListTextBox)
            {
                t.BorderBrush = BrushUnselect;
            }
            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }

        /** 上选输入框 */
        private void Up()
        {
            // Moves to the previous box and wraps from the first box to the last. If mCurTextBox
            // is not in the list, IndexOf gives -1, so the last box is chosen.
            int size = mListTextBox.Count;
            if (size == 0) return;
            int index = mListTextBox.IndexOf(mCurTextBox);
            index--;
            if (index < 0) index = size - 1;
            SelectInputBox(mListTextBox[index]);
        }

        /** 下选输入框 */
        protected void Down()
        {
            // Moves to the next box and wraps from the last box to the first. If mCurTextBox is
            // not in the list, IndexOf gives -1, so the first box is chosen.
            int size = mListTextBox.Count;
            if (size == 0) return;
            int index = mListTextBox.IndexOf(mCurTextBox);
            index++;
            if (index > size - 1) index = 0;
            SelectInputBox(mListTextBox[index]);
        }

        /** 选中支付方式 */
        protected void SelectPayItem(PayItemModel payItem)
        {
            // Only flags one item as selected. The payment mode comes from intent, which this does
            // not change.
            mListPayItem.ForEach(p => p.Selected = false);
            payItem.Selected = true;
            mCurPayItem = payItem;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregisters so the reader stops calling back into a closed dialog.
            ICReaderManager.Get().UnRegisterWatcher(this);
            base.OnClosed(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Adds nothing to the base behaviour.
            base.OnClosing(e);
        }


        /// <summary>
        /// The first character after a reset records the start time for hand-typing detection. Text
        /// then goes through the same Append path as the keypad.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);

            if (isFirstInputTime)
            {
                firstInputTime = Ride.util.DateUtils.getTimeStamp();
                isFirstInputTime = false;
            }
            Append(e.Text);
        }

        /// <summary>
        /// Adds one character to the active box. It enforces mode locks, length limits, one dot
        /// with at most two decimals, and the limit cap. Strings longer than one character, such as
        /// pasted text, are ignored.
        /// </summary>
        private void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            TextBox t = mCurTextBox;
            if (t == null) return;
            if (isShoppingCardPay())
            {
                // A card with zero cash balance keeps the amount at 0.00.
                if (mShoppingCard != null && mShoppingCard.getPrice() == 0)
                {
                    etPayValue.Foreground = Brushes.Gray;
                    if (t == etPayValue)
                    {
                        SetPrice("0.00");
                        return;
                    }
                }
                // In card mode a limit of 0 or less blocks typing in both boxes, the number box
                // included.
                if (mLimitValue <= 0) return;
            }
            if (isWalletPay())
            {
                // A member with no cash balance keeps the amount at 0.00.
                if (mMember != null && mMember.getCashWallet() == 0)
                {
                    etPayValue.Foreground = Brushes.Gray;
                    if (t == etPayValue)
                    {
                        SetPrice("0.00");
                        return;
                    }
                }
                // While a gift deduction is shown, the amount cannot be typed, because RefreshUI
                // has already set the split.
                if (t == etPayValue && crlReduce.Visibility == Visibility.Visible) return; //会员显示赠送抵扣时
                if (mLimitValue <= 0) return;
            }
            string current = t.Text;
            int curLength = current.Length;

            // The amount box takes up to 8 characters and the number box up to 20.
            int max = 8;
            if (t == etNo)
            {
                max = 20;
            }

            if (curLength >= max)
            {
                return;
            }

            bool isDot = input.Equals(".");
            bool isMoney = t == etPayValue;
            // A dot is accepted only in the amount box.
            if (isDot && !isMoney) return;

            if (mRestInput)
            {
                // The first character after a box is selected replaces its text, and a dot becomes
                // "0.".
                t.Text = isDot ? "0." : input;
                mRestInput = false;
            }
            else
            {
                bool hasDot = current.Contains(".");
                if (hasDot)
                {
                    if (isDot) return;
                    int dot = current.IndexOf(".");
                    // Allows at most two decimals. For example, "12.34" has length 5 and its dot
                    // at index 2, so 5 − 2 = 3 > 2 and further digits are rejected.
                    if (curLength - dot > 2)
                    {
                        return;
                    }
                }
                else
                {
                    // A dot typed into an empty box becomes "0.".
                    if (isDot && curLength == 0)
                    {
                        t.Text = "0.";
                        return;
                    }
                }
                string next = current + input;
                t.Text = next;

                if (mShoppingCard != null)
                {
                    // For a card, an amount at or above the limit is replaced with the limit. For
                    // example, typing "9" after "9" with a limit of 50 turns 99 into 50.00.
                    if (mLimitValue >= 0 && DecimalUtils.Trim(etPayValue.Text) >= mLimitValue)
                    {
                        next = DecimalUtils.Format(mLimitValue);
                        SetPrice(next);
                    }
                }
                if (mMember != null)
                {
                    // Members are capped by the bonus limit in bonus mode and by the unpaid amount
                    // otherwise. A cap of 0 means no clamp.
                    float max2 = isBonusPay() ? mLimitValue : mUnPaidPrice;
                    if (max2 > 0 && DecimalUtils.Trim(etPayValue.Text) >= max2)
                    {
                        next = DecimalUtils.Format(max2);
                        SetPrice(next);
                    }
                }
            }
        }

        /// <summary>
        /// Opens as a modal dialog owned by this one.
        /// </summary>
        private void ShowShortcutKeyTable()
        {
            new ShortcutKeyTableDialog(this).ShowDialog();
        }

        /// <summary>
        /// Keypad digits go through the same rules as typed digits, but without the timing start
        /// that OnTextInput records.
        /// </summary>
        public void OnClickNum(string num)
        {
            Append(num);
        }

        /// <summary>
        /// Keypad dot goes through the same decimal rules as a typed dot.
        /// </summary>
        public void OnClickDot()
        {
            Append(".");
        }

        /// <summary>
        /// Keypad backspace reaches the same BackSpace used by the Back hotkey.
        /// </summary>
        public void OnClickBackspace()
        {
            BackSpace();
        }

        /// <summary>
        /// Removes the last character of the active box. It changes neither the selected member or
        /// card nor the timing.
        /// </summary>
        private void BackSpace()
        {
            if (mCurTextBox == null) return;
            string current = mCurTextBox.Text;
            int curLength = current.Length;
            if (curLength > 0) mCurTextBox.Text = current.Substring(0, curLength - 1);
        }

        /// <summary>
        /// Clears everything: timing, member, card and both boxes, then refreshes and focuses the
        /// number box. The limit goes back to the unpaid amount, except in bonus mode, where it
        /// keeps its last value.
        /// </summary>
        public void OnClickFunctionButton()
        {
            isFirstInputTime = true;
            mMember = null;
            mShoppingCard = null;
            foreach (var t in mListTextBox)
            {
                t.Clear();
            }

            RefreshUI();
            SelectInputBox(etNo);
            if (intent != INTENT_BONUS) mLimitValue = mOrder.getUnpaidPrice();
        }


        /// <summary>
        /// Enter first queries when the number box holds an unlooked-up number. Because the query
        /// is asynchronous, the Confirm check on the same key press sees only a member or card
        /// applied earlier. Focus always moves down afterwards.
        /// </summary>
        public virtual void OnClickConfirm()
        {
            if (mCurTextBox == etNo && !string.IsNullOrEmpty(etNo.Text) && mMember == null && mShoppingCard == null) //会员/购物卡号查询
            {
                OnClickQuery();
            }
            if (!string.IsNullOrEmpty(etPayValue.Text) && (mMember != null || mShoppingCard != null)) //是否输入了充值金额
            {
                Confirm();
            }
            Down();
        }

        /// <summary>
        /// Escape closes without paying, and the key is reported as handled.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // While this dialog is active, toast messages show in its own panel.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // The panel is released again when another window becomes active.
            Growl.SetGrowlParent(GrowlPanel, false);
        }

        private bool mIsBinding = false;
        /// <summary>
        /// A card read puts the number into the box on the UI thread and queries it like a typed
        /// number. No keystroke timing is recorded for it.
        /// </summary>
        public void OnReadSuc(string data)
        {
            if (!isClosed || !string.IsNullOrEmpty(data))
            {
                RunOnUiThread(() =>
                {
                    if (mIsBinding)
                    {
                        mIsBinding = false; //只在组装白卡时绑定到对应IC物理卡
                    }
                    else
                    {
                        etNo.Text = data;
                        OnClickQuery();
                    }
                });
            }
        }

        public void OnReadFail(string errMsg)
        {
            // Read errors are shown only while the dialog is open.
            if (!isClosed)
            {
                RunOnUiThread(() =>
                {
                    ToastWaring(errMsg);
                });
            }
        }

        /// <summary>
        /// Stores the member, logs it into the order unless this is an add-member payment, and
        /// moves focus to the amount box. In bonus mode it reapplies the cached rate, which does
        /// nothing until the rate request has returned a positive value.
        /// </summary>
        public void applyMember(Member member)
        {
            mMember = member;
            if (!isAddMemberPay) mOrder.loginMember(member); //是否是充值会员
            if (mCurTextBox == etNo)
            {
                Down();
            }
            if (isBonusPay() && member != null) //刷新积分可抵扣金额
            {
                setBonusRate(mBonusRate);
            }
        }

        /// <summary>
        /// Last positive rate from the server; 0 until the rate request succeeds.
        /// </summary>
        private float mBonusRate = 0;

        /// <summary>
        /// Shows the rate and, once a member is applied, sets the bonus limit to the smaller of the
        /// unpaid amount and points × rate (4 decimals). For example, 500 points at 0.01 give 5, so
        /// unpaid 30 yields a limit of 5. The RefreshUI call then recomputes the suggested amount.
        /// </summary>
        private void setBonusRate(float rate)
        {
            if (rate <= 0) return;
            mBonusRate = rate;
            fieldBonusRate.Visibility = Visibility.Visible;
            fieldBonusRate.FieldValue = "1:" + rate.Format3();
            Member m = mMember;
            if (m != null)
            {
                float max = (m.bonus * rate).Trim(4);
                mLimitValue = Math.Min(mUnPaidPrice, max);
                fieldBonusMostAmount.Visibility = Visibility.Visible;
                fieldBonusMostAmount.FieldValue = max.Format();
                RefreshUI();
            }
            else
            {
                fieldBonusMostAmount.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores the card and moves focus to the amount box. Unlike applyMember, it does not
        /// refresh the view; the callers call RefreshUI afterwards.
        /// </summary>
        public void applyShoppingcard(ShoppingCard shoppingcard)
        {
            mShoppingCard = shoppingcard;
            if (mCurTextBox == etNo)
            {
                Down();
            }
        }

        /// <summary>
        /// Each predicate compares the fixed intent, so exactly one of the three is true for the
        /// mapped names.
        /// </summary>
        private bool isBonusPay()
        {
            return intent == INTENT_BONUS;
        }

        private bool isWalletPay()
        {
            return intent == INTENT_WALLET;
        }
        private bool isShoppingCardPay()
        {
            return (intent == INTENT_SHOPPING_CARD);
        }
    }
}
