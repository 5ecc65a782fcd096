/*
 * Holds the amount being typed for the selected payment method as text. The text is fed one
 * character at a time by the on-screen keyboard and capped by a limit taken from the order's
 * unpaid price. Once registered through Subscriber, it reacts to payments, order changes, member
 * login or logout, and method selection by recomputing the limit and resetting the text. Every
 * change goes through SetPrice, which clamps the value to mLimit and publishes it on the event
 * bus. mResetInput marks that the next keystroke replaces the text instead of appending to it.
 */
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.util;
using Ride.view.control.keyboard;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.control.paywindow
{
    /// <summary>
    /// InputPriceBar.xaml 的交互逻辑
    /// </summary>
    public partial class InputPriceBar : PayActionWatcher, KeyboardEventListener
    {
        private OrderManager mOrderMng;
        private Order mOrder;

        /// <summary>
        /// Maximum length of the typed text. Appending stops once the text reaches it.
        /// </summary>
        public int mMaxLength { get; set; } = 10;
        private string mPriceTxt = "";
        /// <summary>
        /// Ceiling used by SetPrice. It is the unpaid price, or float.MaxValue for the methods
        /// GetLimitPrice treats as unlimited.
        /// </summary>
        private float mLimit = 0f;//输入限制
        /// <summary>
        /// Set after a clamp, a Clear, or any RefreshUI(true). While true, the next key starts a
        /// fresh amount.
        /// </summary>
        private bool mResetInput;//重复输入（输入框编辑完成）

        private PayActionEventBus mEventBus;
        /// <summary>
        /// Null until OnPayItemSelected runs. RefreshUI reads its Name directly, so a method must
        /// be selected before any refresh.
        /// </summary>
        private PayItemModel mCurPayItem;

        PayShotCut mShotCut;

        public InputPriceBar()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            mOrderMng = OrderManager.Get();
            mOrder = mOrderMng.GetOrder();

            mLimit = mOrder.getUnpaidPrice();
            mResetInput = true;
            tvInputPrice.TextType = HandyControl.Data.TextType.PInt;
            crlKeyboard.SetListener(this);
            mShotCut = PayShotCut.Get();
            crlKeyboard.SetFnText("挂单(" + mShotCut.HangupOrder.ToString() + ")");
            // Starts the bar prefilled with the whole unpaid amount.
            SetPrice(DecimalUtils.Format(mLimit));
        }

        public void RefreshUI(bool resetInput = false)
        {
            float unPaid = mOrder.getUnpaidPrice();
            // Only ever lowers the shown amount, down to a smaller unpaid price. A larger unpaid
            // price leaves the typed text as it is.
            if (unPaid < DecimalUtils.Trim(GetPrice()))
            {
                SetPrice(DecimalUtils.Format(unPaid));
            }
            tvPayMethodCur.Text = mCurPayItem.Name;
            if (resetInput) mResetInput = true;
        }

        public void OnTextInput(string input)//长按，通知输入很多次
        {
            // Accepts exactly one character per call, so a long press arrives as repeated calls.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            if (mResetInput)//如果是第一次输入
            {
                // The first key after a reset replaces the text, and a "." becomes "0.".
                SetPrice(input.Equals(".") ? "0." : input);
                mResetInput = false;
                return;
            }
            int currentLength = mPriceTxt.Length;
            if (!(currentLength < mMaxLength)) return;
            bool isInputDot = input.Equals(".");
            bool existsDot = mPriceTxt.Contains(".");
            if (existsDot)//已经有小数点情况
            {
                if (isInputDot) return;
                int indexDot = mPriceTxt.IndexOf(".");
                // Allows at most two decimals. For "12.3", 4 − 2 = 2 passes and the next digit is
                // appended; for "12.34", 5 − 2 = 3 is rejected.
                if (currentLength - indexDot > 2) return;//2位小数
            }
            else//没有小数点情况
            {
                if (isInputDot && currentLength == 0)
                {
                    SetPrice("0.");
                    return;
                }
            }
            SetPrice(mPriceTxt + input);
        }

        public void SetPrice(string price)
        {
            // A value equal to or above the limit is replaced by the formatted limit and re-arms
            // the reset. For example, with a limit of 50, typing "5" then "6" gives "56", which is
            // clamped to 50.
            if (DecimalUtils.Trim(price) >= mLimit)//设置价格
            {
                price = DecimalUtils.Format(mLimit);
                mResetInput = true;
            }
            tvInputPrice.Text = mPriceTxt = price;
            if (mPriceTxt.Length > 10)
            {
                tvInputPrice.FontSize = 28;
            }
            else
            {
                tvInputPrice.FontSize = 40;
            }
            // The ?. skips publishing while the constructor runs, before Subscriber has set the
            // bus. The method label comes from the text block that RefreshUI fills.
            mEventBus?.NotifyForInputPriceChanged(tvPayMethodCur.Text, mPriceTxt);
        }

        public string GetPrice()
        {
            return mPriceTxt;
        }


        public void Clear()
        {
            SetPrice("");
            // Sets the reset flag explicitly, because SetPrice sets it only when clamping.
            mResetInput = true;
        }

        public void BackSpace()//退格
        {
            int length = mPriceTxt.Length;
            // In the reset state, or with one character left, backspace clears everything instead
            // of trimming one character.
            if (length == 1 || mResetInput)
            {
                Clear();
                return;
            }
            if (length > 0)
            {
                SetPrice(mPriceTxt.Substring(0, length - 1));
            }
        }

        public void OnPayOnce(PayMethod payMethod)//支付金额改变
        {
            // The limit is recomputed first, so this SetPrice clamps against the new unpaid
            // amount.
            SetPrice(DecimalUtils.Format(mLimit = GetLimitPrice()));
            RefreshUI(true);
        }


        public void OnPayItemSelected(PayItemModel payItem)//支付方式改变
        {
            mCurPayItem = payItem;
            RefreshUI(true);
            // A non-cash method with empty text is prefilled with the unpaid amount. Cash is left
            // empty for typing.
            if (!payItem.Name.Equals("现金支付"))
            {
                if (string.IsNullOrEmpty(mPriceTxt))
                {
                    float unPaid = mOrder.getUnpaidPrice();
                    SetPrice(DecimalUtils.Format(unPaid));//自动填充实付金额
                }
            }
            // Updated only after the prefill, so the prefill above was clamped against the
            // previous limit.
            mLimit = GetLimitPrice();
        }

        public void OnMemberLogin(module.member.model.Member member)
        {
            RefreshUI(true);
        }

        private float GetLimitPrice()
        {
            bool unlimited = false;
            if (mCurPayItem != null)
            {
                string payName = mCurPayItem.Name;
                // && binds tighter than ||. Cash is therefore always unlimited, while "刷码支付" is
                // unlimited only when DirectPayAfterCaughtCode is set.
                unlimited = payName.Equals("现金支付") || payName.Equals("刷码支付") && module.setting.GlobalSetting.Get().CashierSetting.DirectPayAfterCaughtCode;
            }
            // Stores the result in mLimit as well as returning it.
            return mLimit = unlimited ? float.MaxValue : mOrder.getUnpaidPrice();//现金支付不限制
        }

        public void OnMemberLogout(module.member.model.Member member)
        {
            SetPrice(DecimalUtils.Format(mLimit = GetLimitPrice()));
            RefreshUI(true);
        }

        public void OnClickHangUp()
        {
        }

        public void OnClickPay()
        {
        }

        public void OnOrderDataChanged()
        {
            SetPrice(DecimalUtils.Format(mLimit = GetLimitPrice()));
            RefreshUI(true);
        }

        public void OnInputPriceChanged(string payMethod, string value)
        {
        }

        public void Subscriber(PayActionEventBus eventBus)
        {
            mEventBus = eventBus;
            eventBus.Register(this);
        }

        public void OnClickNum(string num)
        {
            OnTextInput(num);
        }

        public void OnClickDot()
        {
            OnTextInput(".");
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        /// <summary>
        /// Sends the configured hang-up shortcut key instead of calling a handler, so the button
        /// follows whatever key is bound.
        /// </summary>
        public void OnClickFunctionButton()
        {
            Keyboard.Press(mShotCut.HangupOrder);
        }

        public void OnClickConfirm()
        {
            // Confirm does not read the text here; it only asks the bus to start payment.
            mEventBus.NotifyForOnClickPay();
        }
    }
}
