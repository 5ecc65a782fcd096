/*
 * Lets the cashier pay part of an order from a shopping card by typing an amount on the keypad or
 * keyboard, with an optional gift-balance deduction. InitData works out mLimitValue, the most that
 * may be charged, and mReducePrice, the gift deduction. Append clamps typing to that limit and
 * Confirm checks it again. Confirm closes the dialog and reports up to two unpaid PayMethods to
 * the SetListener action: the gift deduction first, then the card amount. The bool tells the
 * caller whether to go on to another card.
 */
using HandyControl.Controls;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.shop;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using Ride.view.window;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ride.view.dialog
{

    /// <summary>
    /// 购物卡支付对话框
    /// </summary>
    public partial class ShoppingCardPayDialog : BaseDialog, KeyboardEventListener
    {
        private bool mIsPaying = false;
        private float mDefPrice = 0;
        private string mOrderNo;
        private Action<PayMethod, bool> mActionSucceed;
        public bool mAllowInputDot = true;
        public int mMaxLength = 20;
        public bool mRestInput = true;
        private float mHandselPrice;
        /// <summary>
        /// The upper bound for the charged amount: the smaller of the unpaid amount and the card
        /// balance, less any gift deduction, and never below zero.
        /// </summary>
        private float mLimitValue;
        private module.shoppingcard.ShoppingCard mCard;
        private float mWallet;
        private float mUnPaidPrice;
        private module.order.model.Order mOrder;
        /// <summary>
        /// The gift-balance deduction computed in InitData, or 0 when none applies.
        /// </summary>
        private float mReducePrice = 0;

        /// <summary>
        /// 购物卡支付对话框
        /// </summary>
        /// <param name="card"></param>
        /// <param name="order"></param>
        /// <param name="price"></param>
        /// <param name="owner"></param>
        public ShoppingCardPayDialog(module.shoppingcard.ShoppingCard card, module.order.model.Order order, float price = 0, System.Windows.Window owner = null) : base(owner)
        {
            mOrder = order;
            mOrderNo = order.getNo();
            mUnPaidPrice = order.getUnpaidPrice();
            // The default amount trimmed to two decimals. InitView shows the smaller of it and the
            // limit.
            mDefPrice = DecimalUtils.Trim(price, 2);
            mCard = card;
            InitializeComponent();
        }

        protected override void InitData()
        {
            Map<Key, Action> km = new Map<Key, Action>
            {
                { Key.F11,new Action(()=>Confirm(true))},
                { Key.Back,new Action(BackSpace)},
                { Key.Return,new Action(OnClickConfirm)},
                {Key.F1,new Action(ShowShortcutKeyTable)},
            };
            module.hotkey.HotKeyManager.Get().Register(this, km);
            mWallet = mCard.getPrice();
            // Without a gift deduction the limit is simply the smaller of the unpaid amount and
            // the card balance. For example, an unpaid amount of 50 and a balance of 80 give 50.
            mLimitValue = Math.Min(mUnPaidPrice, mWallet);
            var g = mCard.getGiftPrice();

            if (ShopConfigUtils.Get().AllowShoppingCardHandsel())
            {
                if (g > 0)
                {
                    var rate = ShopConfigUtils.Get().GetHandselReduceRate();
                    if (rate > 0)
                    {
                        var already = false;
                        // The deduction is applied at most once per order: it is skipped if the
                        // pay list already holds an entry named 购物卡赠送金.
                        foreach (var pay in mOrder.pay_list)
                        {
                            if (pay.name.Equals("购物卡赠送金"))
                            {
                                already = true;
                                break;
                            }
                        }
                        if (!already)
                        {
                            float totalPrice = 0;
                            var hAll = ShopConfigUtils.Get().HandselAllPro();
                            // Unless HandselAllPro is on, discounted products are left out of the
                            // base for the deduction.
                            foreach (var pro in mOrder.pro_list)
                            {
                                if (!hAll && pro.HasDiscounts()) continue;
                                totalPrice += pro.GetRealPrice();
                            }
                            // The deduction is base × rate, trimmed and capped at the card's gift
                            // balance. For example, with base 100, rate 0.05 and gift 3, the 5 is
                            // capped to 3. With unpaid 100 and balance 80 the limit is then
                            // min(97, 80) = 80.
                            var yj = (float)DecimalUtils.Trim(totalPrice * rate, 2);
                            if (yj > g) yj = g;
                            mReducePrice = yj;
                            mLimitValue = DecimalUtils.Trim(Math.Min(mUnPaidPrice - yj, mWallet), 2);
                            if (mLimitValue < 0) mLimitValue = 0;
                            if (yj > 0)
                            {
                                crlReduce.Visibility = Visibility.Visible;
                                tvReducePrice.Text = "￥" + DecimalUtils.Format(yj);
                            }

                        }
                    }
                }
            }
        }

        public override void InitView()
        {
            // With the default price of 0 the box starts at 0. Because mRestInput is true, the
            // first key replaces it.
            tvInput.Text = DecimalUtils.Format(Math.Min(mLimitValue, mDefPrice));
            tvWallet.Text = "￥" + DecimalUtils.Format(mCard.price);
            tvGiftWallet.Text = "￥" + DecimalUtils.Format(mCard.handsel_price);
            tvExpiredTime.Text = "到期时间：" + mCard.end_time;
            tvName.Text = "姓名：" + mCard.name;
            tvCardNo.Text = "卡号：" + mCard.no;
            crlKeyboard.SetFnText("下一张\n(F11)");
            crlKeyboard.SetListener(this);
        }

        private  void ShowShortcutKeyTable()
        {
            new ShortcutKeyTableDialog(this).ShowDialog();
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            Append(e.Text);
        }

        private void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            var txt = tvInput.Text;
            var length = txt.Length;
            // mMaxLength caps the text at 20 characters. Dots are allowed unless mAllowInputDot is
            // cleared.
            if (length >= mMaxLength) return;
            var isDot = input.Equals(".");
            if (isDot && !mAllowInputDot) return;
            if (mRestInput)
            {
                tvInput.Text = isDot ? "0." : input;
                mRestInput = false;
                return;
            }
            bool already = txt.Contains(".");
            if (already)
            {
                if (isDot) return;
                var p = txt.IndexOf(".");
                // At most two decimals are allowed, since the dot-position check stops input once
                // two digits follow the dot.
                if (length - p > 2) return;
            }
            else
            {
                if (isDot && length == 0)
                {
                    tvInput.Text = "0.";
                    return;
                }
            }
            string newTxt = txt + input;
            // A value over the limit is replaced by the formatted limit, and mRestInput is set so
            // that the next key starts a new value. For example, with a limit of 45, typing "4"
            // then "6" shows 45. A limit of 0 turns this clamp off.
            if (mLimitValue > 0 && DecimalUtils.Trim(newTxt, 2) > (mLimitValue))
            {
                newTxt = DecimalUtils.Format(mLimitValue);
                mRestInput = true;
            }
            tvInput.Text = newTxt;
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        public void OnClickDot()
        {
            Append(".");
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        private void BackSpace()
        {
            var txt = tvInput.Text;
            var l = txt.Length;
            if (l > 0)
                tvInput.Text = (txt.Substring(0, l - 1));
        }


        public void OnClickFunctionButton()
        {
            Confirm(true);
        }

        public virtual void OnClickConfirm()
        {
            Confirm();
        }

        private void Confirm(bool next = false)
        {
            var txt = tvInput.Text;
            var r = DecimalUtils.Trim(txt, 2);
            // The typed value is checked again here because Append clamps only when the limit is
            // above zero.
            if (r > mLimitValue)
            {
                ToastWaring("错误的金额");
                return;
            }
            // The same card may appear only once among the order's shopping card payments.
            foreach (var pay in mOrder.pay_list)
            {
                if (pay.isShoppingCard())
                {
                    if (pay.card_no.Equals(mCard.no))
                    {
                        ToastWaring("购物卡：" + pay.card_no + "已使用");
                        return;
                    }
                }
            }
            // Closes before reporting. The gift deduction is always sent with next=false, so only
            // the card payment carries the caller's choice to continue with another card.
            Close();
            if (mReducePrice > 0)
            {
                var p = new PayMethod("购物卡赠送金", DecimalUtils.Trim(mReducePrice, 2), 0) { card_no = mCard.no };
                p.paid = false;
                mActionSucceed?.Invoke(p, false);
            }
            // A zero amount sends no card payment, leaving at most the gift deduction.
            if (r > 0)
            {
                var p = new PayMethod("购物卡", r, 0) { card_no = mCard.no };
                p.paid = false;
                mActionSucceed?.Invoke(p, next);
            }
        }

        public void SetListener(Action<PayMethod, bool> action)
        {
            mActionSucceed = action;
        }

        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }
    }
}
