/*
 * Base dialog for editing numbers with a keyboard. Typed characters (OnTextInput) and on-screen
 * keys (OnClickNum, OnClickDot) all go through Append, which checks length, dots, decimal places
 * and an upper limit before writing to the selected box. The shared flag mRestInput makes the next
 * key replace the box's text instead of extending it. Selecting a box, setting a value and
 * clamping to the limit all turn that flag back on. Backspace, Enter and F11 are registered in
 * InitData and go to BackSpace, OnClickConfirm and OnClickFunctionButton; subclasses override
 * these to give each dialog its meaning.
 */
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ride.view.dialog.InputDialog
{
    /// <summary>
    /// BaseKeyboardInputDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BaseKeyboardInputDialog : Ride.view.dialog.BaseDialog, Ride.view.control.keyboard.KeyboardEventListener
    {
        /// <summary>
        /// Initial text from the constructor; InitView copies it into tvInput only when it is
        /// non-empty.
        /// </summary>
        private string mDefValue;

        /// <summary>
        /// 允许使用 . （英文的小数点符号）
        /// </summary>
        public bool mAllowInputDot = true;

        /// <summary>
        /// 允许输入小数的位数
        /// </summary>
        public int mAllowDecimalPlace = 2;

        /// <summary>
        /// 限制最大输入位数
        /// </summary>
        public int mMaxLength = 20;

        /// <summary>
        /// 若为ture，则立马Append会覆盖原内容，false即为追加
        /// </summary>
        public bool mRestInput = true;
        /// <summary>
        /// Upper bound checked by Append. Zero or a negative value turns the check off. Set through
        /// SetLimit.
        /// </summary>
        private float mLimitValue;//限制值

        /// <summary>
        /// When true, going over mLimitValue resets the text to 0.00 instead of clamping it to the
        /// limit. Set through SetLimiZero.
        /// </summary>
        private bool ISZero = false;//超过最高限额并清零

        /// <summary>
        /// Read only in InitView: when false, enableHotKeyFuse is turned off.
        /// </summary>
        protected bool mIsDecimalType = true;//是否是数字类型
        public HandyControl.Controls.TextBox mCurTextBox;
        /// <summary>
        /// Counts how many times Append took the reset-to-zero path after the value went over the
        /// limit.
        /// </summary>
        public int moreThanW = 0;
        /// <summary>
        /// 短信验证码
        /// </summary>
        public string mSmsCode = "";
        /// <summary>
        /// Card number that GetVipSmscode sends when it requests an SMS code.
        /// </summary>
        public string mVipCardNo = "";
        /// <summary>
        /// Boxes that SelectInputBox gives the unselected border; InitData adds tvInput.
        /// </summary>
        public List<HandyControl.Controls.TextBox> mListTextBox = new List<HandyControl.Controls.TextBox>();


        public BaseKeyboardInputDialog(string defValue = "", System.Windows.Window owner = null)
            : base(owner)
        {
            mDefValue = defValue;

            InitializeComponent();
        }


        protected override void InitData()
        {
            mListTextBox.Add(tvInput);

            // Each key maps to its handler; REPLACE overwrites any earlier entry for the same key.
            Map<Key, System.Action> map = new Map<Key, System.Action>();
            map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F11, OnClickFunctionButton, KeyAlreadyExistAction.REPLACE);

            Ride.module.hotkey.HotKeyManager.Get().Register(this, map);

        }

        public override void InitView()
        {
            if (!string.IsNullOrEmpty(mDefValue))
                this.tvInput.Text = mDefValue;

            // The back button closes the dialog and marks the event handled so it does not go
            // further.
            Back.OnClickDown((sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            tvInput.TextChanged += TextBox_TextChanged;
            // Selecting tvInput at start turns overwrite mode on, so the first key replaces the
            // default value instead of adding to it.
            SelectInputBox(this.tvInput);

            // Clicking the input area selects tvInput again, which also makes the next key
            // overwrite its text.
            gInputInfo.OnClickDown((sender, args) =>
            {
                SelectInputBox(tvInput);
                args.Handled = true;
            });

            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");

            if (!mIsDecimalType)
                enableHotKeyFuse = false;
        }

        /// <summary>
        /// Shrinks the font as the text grows, starting from the current FontSize: more than 13
        /// characters subtracts 8, more than 20 subtracts 20, and the size never goes below 10.
        /// Each change starts from the size already reduced, so at 14 characters a size of 24
        /// becomes 16, then 10 on the next change. Up to 13 characters the size is left as it is.
        /// </summary>
        public void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double priceFontSize = tvInput.FontSize;
            int length = tvInput.Text.Length;
            double newFontSizeRes;
            switch (length)
            {
                case int n when n > 13 && n <= 20:
                    newFontSizeRes = priceFontSize - 8;
                    break;
                case int n when n > 20:
                    newFontSizeRes = priceFontSize - 20;
                    break;
                default:
                    newFontSizeRes = priceFontSize;
                    break;
            }
            tvInput.FontSize = newFontSizeRes > 10 ? newFontSizeRes : 10;
        }

        protected SolidColorBrush BrushUnselect = new SolidColorBrush() { Color = Colors.LightGray };
        protected SolidColorBrush BrushSelect = new SolidColorBrush() { Color = Color.FromRgb(80, 187, 123) };

        /// <summary>
        /// Makes et the target of Append and BackSpace. Among mListTextBox, only et gets the
        /// selected border. Overwrite mode is turned on so the next key replaces et's text.
        /// </summary>
        protected void SelectInputBox(HandyControl.Controls.TextBox et)
        {
            mCurTextBox = et;
            foreach (var item in mListTextBox) {
                item.BorderBrush = BrushUnselect;
            }

            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }

        /// <summary>
        /// Writes tvInput directly, skipping Append's checks, and turns overwrite mode on.
        /// </summary>
        public void setInputValue(string value)
        {
            tvInput.Text = value;
            mRestInput = true;
        }

        public void setAllowDecimalPlace(int allowPlace)
        {
            mAllowDecimalPlace = allowPlace;
        }
        public bool isFirstInputTime = true;
        /// <summary>
        /// Records the time of the first text input once, then passes the typed text to Append,
        /// which drops anything longer than one character.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (isFirstInputTime)
            {
                firstInputTime = DateUtils.getTimeStamp();
                isFirstInputTime = false;
            }
            Append(e.Text);
        }

        public bool AllowInput = true;
        public bool IsInputProPrice = false;
        public long firstInputTime;

        /// <summary>
        /// Ignores input that is empty or longer than one character, input while AllowInput is
        /// false, input with no selected box, and input once the text already has mMaxLength
        /// characters. In overwrite mode the character replaces the text ('.' becomes '0.') and the
        /// mode switches to appending. When appending, a second dot is refused, and so are digits
        /// past mAllowDecimalPlace after the dot. With 2 places, '3.14' has length 4 and the dot at
        /// 1, so 4 - 1 = 3 &gt; 2 and '5' is refused; '3.1' gives 2, so '4' is accepted.
        /// </summary>
        public void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1 || !AllowInput) return;
            if (mCurTextBox == null)
                return;
            string input_now = mCurTextBox.Text;
            int pos = input_now.Length;
            if (pos >= mMaxLength) return;
            bool isDot = input.Equals(".");
            if (isDot && !mAllowInputDot) return;
            if (mRestInput)
            {
                // Even a single replacing digit is checked against the limit. Unlike the append
                // branch, overwrite mode ends here even after clamping.
                if (mLimitValue>0 && DecimalUtils.Trim(input, 2) > mLimitValue)//超过最高限额
                    input = ISZero ? "0.00" : DecimalUtils.Format(mLimitValue);
                mCurTextBox.Text = isDot ? "0." : input;
                mRestInput = false;
            }
            else
            {
                bool exitDot = input_now.Contains(".");
                if (exitDot)
                {//限制小数
                    if (isDot)
                        return;
                    int dot = input_now.IndexOf(".");
                    if (pos - dot > mAllowDecimalPlace)
                        return;
                }
                else
                {
                    if (isDot)
                    {
                        // A dot typed into an empty box becomes '0.'. A dot after digits goes on
                        // and is appended.
                        if (pos == 0)
                        {
                            mCurTextBox.Text = "0.";
                            return;
                        }
                    }
                }
                string res = input_now + input;
                // Over the limit, the text becomes 0.00 (counted in moreThanW) or the formatted
                // limit, and overwrite mode is turned back on. Example: with limit 50, '5' plus
                // '6' gives 56 > 50, so the text becomes the formatted 50.
                if (mLimitValue > 0 && DecimalUtils.Trim(res, 2) > mLimitValue)//超过最高限额
                {
                    if (ISZero)
                    {
                        res = "0.00";
                        moreThanW += 1;
                        mRestInput = true;
                    }
                    else
                    {
                        res = DecimalUtils.Format(mLimitValue);
                        mRestInput = true;
                    }

                }
                mCurTextBox.Text = res;
            }
        }

        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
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

        /// <summary>
        /// Removes the last character of the selected box and leaves an empty box as it is. Unlike
        /// Append, it does not change mRestInput.
        /// </summary>
        private void BackSpace()
        {
            if (mCurTextBox == null)
                return;
            string input_now = mCurTextBox.Text;
            int pos = input_now.Length;
            switch (pos)
            {
                case 0:
                    break;
                case 1:
                    mCurTextBox.Text = "";
                    break;
                default:
                    mCurTextBox.Text = input_now.Substring(0, pos - 1);
                    break;
            }
        }

        public void SetVipCardNo(string cardno)
        {
            mVipCardNo = cardno;
        }

        /// <summary>
        /// When the key's label shows the code-request or resend text, this restarts the 60-second
        /// countdown and requests a code; otherwise it clears tvInput. The label itself acts as the
        /// state: during the countdown it shows the seconds left, matches neither label, and a
        /// click clears the input.
        /// </summary>
        public virtual void OnClickFunctionButton()
        {

            if (crlKeyboard.tvFn.Text.EqualsAnyOne("验证码(F11)", "重新发送"))
            {
                timeCount = 60;
                DelaySend();
                GetVipSmscode();
            }
            else
                tvInput.Text = "";
 
        }

        /// <summary>
        /// Posts the card number with type card_no. On success, the returned code is stored in
        /// mSmsCode, which MemberPsdDialog checks on confirm. Replies that arrive after the dialog
        /// has closed are ignored.
        /// </summary>
        public void GetVipSmscode()
        {
            var ps = Map("type", "card_no");
            ps.Put("card_no", mVipCardNo);
            HttpRequester.Post<VipSmscodeResult>(net.ApiClient.GET_VIP_SMSCODE, ps, data =>
            {
                if (isClosed)
                {
                    return;
                }
                if (data.IsSucceed())
                {
                    mSmsCode = data.code;
                }
            });
        }

        /// <summary>
        /// Seconds left before resend is offered again; OnClickFunctionButton resets it to 60.
        /// </summary>
        private int timeCount = 60;
        /// <summary>
        /// 延时发送
        /// </summary>
        private void DelaySend()
        {
            // Reschedules itself every second until timeCount reaches 0, showing the seconds left
            // on the key. Starting from 60, the first tick shows 59 and the 60th shows the resend
            // label. Closing the dialog stops the chain.
            this.PostDelay(() =>
            {
                if (isClosed)
                {
                    return;
                }
                timeCount -= 1;

                if (timeCount <= 0)
                {
                    crlKeyboard.SetFnText("重新发送");
                }
                else
                {
                    crlKeyboard.SetFnText(timeCount + "s重新发送");
                    DelaySend();
                }

            }, 1000, true);
        }

        /// <summary>
        /// Empty hook that subclasses override with their confirm behaviour; several call it first.
        /// </summary>
        public virtual void OnClickConfirm()
        {

        }

        /// <summary>
        /// 设置限额
        /// </summary>
        /// <param name="limit"></param>
        public void SetLimit(float limit)
        {
            // The default of 0 keeps Append's limit check off.
            mLimitValue = limit;
        }

        /// <summary>
        /// 超过限额时若为true则金额清0
        /// </summary>
        /// <param name="isZero"></param>
        public void SetLimiZero(bool isZero)
        {
            ISZero = isZero;
        }
        /// <summary>
        /// 是否输入单品价格
        /// </summary>
        /// <param name="isInputProprice"></param>
        public void SetIsInputProPriceValue(bool isInputProprice = false)
        {
            IsInputProPrice = isInputProprice;
        }



    }

}
