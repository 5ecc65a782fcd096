/*
 * Lets the user enter an amount to erase from an order's unpaid price, capped by a limit. Typed
 * text, the on-screen keyboard callbacks and the Back, Return and F11 hot keys all lead to Append,
 * BackSpace, confirm or clear, and these edit the single input box. Three erase buttons instead
 * fill the box from the unpaid price, and when the computed amount exceeds the limit they warn and
 * put the limit in the box. SetLimit sets the cap and SetAction sets the confirm callback, which
 * receives the box text and decides whether the dialog closes.
 */
using HandyControl.Controls;
using Window = System.Windows.Window;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.util;
using Ride.view.control.keyboard;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TextBox = HandyControl.Controls.TextBox;

namespace Ride.view.dialog.InputDialog {
    public partial class ShowHandEraseDialog : BaseDialog, KeyboardEventListener {
        private bool mAllowInputDot = true;
        private int mAllowDecimalPlace = 2;
        private Func<string, bool> mFunctionOK;
        private int mMaxLength = 20;
        /// <summary>
        /// At zero or below, Append applies no cap; the erase buttons compare against it directly,
        /// so with zero any positive amount triggers the warning.
        /// </summary>
        private float mLimitValue;
        private List<TextBox> mListTextBox = new List<TextBox>();
        /// <summary>
        /// When true, the next accepted character replaces the box content instead of being
        /// appended; it is set when the box is selected and after a value is clamped to the limit.
        /// </summary>
        private bool mRestInput = true;
        private bool ISZero = false;
        private bool mIsDecimalType = true;

        private TextBox mCurTextBox;
        private bool AllowInput = true;

        private Order mOrder;

        public ShowHandEraseDialog(Order order, Window owner = null) : base(owner) {
            mOrder = order;
            InitializeComponent();
        }

        protected override void InitData() {
            mListTextBox.Add(tvInput);
            // Back, Return and F11 mirror the on-screen keyboard's backspace, confirm and function
            // keys.
            Map<Key, Action> keyMap = new Map<Key, Action>();
            keyMap.Put(Key.Back, BackSpace);
            keyMap.Put(Key.Return, OnClickConfirm);
            keyMap.Put(Key.F11, OnClickFunctionButton);
            HotKeyManager.Get().Register(this, keyMap);
        }

        public override void InitView() {
            Back.OnClickDown((_, e) => {
                                 Close();
                                 e.Handled = true;
                             });
            btEraseToDime.Click += (_, args) => {
                EraseToDime();
                args.Handled = true;
            };
            btEraseToFiveDime.Click += (_, args) => {
                EraseToFiveDime();
                args.Handled = true;
            };
            btEraseToYuan.Click += (_, args) => {
                EraseToYuan();
                args.Handled = true;
            };
            tvInput.TextChanged += TextBox_TextChanged;
            // Selecting the box at start makes the first keystroke replace any text already in it.
            SelectInputBox(tvInput);
            gInputInfo.OnClickDown((_, args) => {
                                       SelectInputBox(tvInput);
                                       args.Handled = true;
                                   });

            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");
            
            if(!mIsDecimalType) enableHotKeyFuse = false;
        }
        
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // The base is the box's current size, so every change at 14–20 characters lowers it by
            // another 8, and above 20 by another 20, down to a floor of 10. Shorter text keeps the
            // size it has rather than restoring it.
            double mBigTextAdaptiveFontSize = tvInput.FontSize;
            int textLen = tvInput.Text.Length;
            double _fontSize;
            switch (textLen) {
                case <= 20 and > 13:
                    _fontSize = mBigTextAdaptiveFontSize - 8;
                    break;
                case > 13:
                    _fontSize = mBigTextAdaptiveFontSize - 20;
                    break;
                default:
                    _fontSize = mBigTextAdaptiveFontSize;
                    break;
            }
            tvInput.FontSize = _fontSize > 10 ? _fontSize : 10;
        }
        private void SelectInputBox(TextBox et) {

            mCurTextBox = et;
            foreach (TextBox textBox in mListTextBox) {
                textBox.BorderBrush = BrushUnselect;
            }
            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }
        private SolidColorBrush BrushUnselect = new SolidColorBrush {
                                                                       Color = Colors.LightGray
                                                                     };

        private SolidColorBrush BrushSelect = new SolidColorBrush {
                                                                      Color = Color.FromRgb(80, 187, 123)
                                                                  };
        protected override void OnTextInput(TextCompositionEventArgs e) {
            base.OnTextInput(e);
            Append(e.Text);
        }

        private void Append(string input) {
            // Only single characters are accepted, so multi-character composition text is ignored.
            if (!(!string.IsNullOrEmpty(input) && input.Length <= 1) || !AllowInput) {
                return;
            }

            if (mCurTextBox == null) return;
            string curText = mCurTextBox.Text;
            int oldLeng = curText.Length;
            if (oldLeng >= mMaxLength) {
                return;
            }

            bool isDotInput = input.Equals(".");
            if (isDotInput && !mAllowInputDot) {
                return;
            }

            if (mRestInput) {
                //判断输入是否超过总额
                if (mLimitValue > 0 && DecimalUtils.Trim(input) > mLimitValue) {
                    // Even the first character is checked against the limit; an over-limit digit
                    // is replaced by the formatted limit.
                    input = ISZero ? "0.00" : DecimalUtils.Format(mLimitValue);
                }
                // A leading dot starts the number as "0.".
                mCurTextBox.Text = isDotInput ? "0." : input;
                mRestInput = false;
            } else {
                bool hadDot = curText.Contains(".");
                if (hadDot) {
                    if (isDotInput) {
                        return;
                    }

                    int index = curText.IndexOf(".", StringComparison.Ordinal);
                    // This keeps at most two decimals: "1.2" (length 3, dot at 1, 3−1=2) still
                    // accepts a digit, but "1.23" (4−1=3) rejects it.
                    if (oldLeng - index > mAllowDecimalPlace) {
                        return;
                    }
                } else {
                    // A dot typed into an empty box, for example after a clear, also becomes "0.".
                    if (isDotInput && oldLeng == 0) {
                        mCurTextBox.Text = "0.";
                        return;
                    }
                }

                string str = curText + input;
                //判断输入是否超过定额
                if (mLimitValue > 0 && DecimalUtils.Trim(str) > mLimitValue) {
                    if (ISZero) {
                        str = "0.00";
                        // Clamping sets mRestInput, so the next key starts a new number instead of
                        // extending the clamped value; with limit 5, typing 4 then 9 yields the
                        // formatted 5.
                        mRestInput = true;
                    } else {
                        str = DecimalUtils.Format(mLimitValue);
                        mRestInput = true;
                    }
                }

                mCurTextBox.Text = str;
            }
        }

        protected override bool OnEscKeyDown() {
            Close();
            return true;
        }

        public void OnClickNum(string num) {
            Append(num);
        }

        public void OnClickDot() {
            Append(".");
        }

        public void OnClickBackspace() {
            BackSpace();
        }

        /// <summary>
        /// An empty box is left as is; mRestInput is not changed, so further keys append.
        /// </summary>
        private void BackSpace() {
            if (mCurTextBox == null) return;
            string curText = mCurTextBox.Text;
            int leng = curText.Length;
            switch (leng) {
                case > 1:
                    mCurTextBox.Text = curText.Substring(0, leng - 1);
                    break;
                case > 0:
                    mCurTextBox.Text = curText.Substring(0, leng - 1);

                    break;
            }
        }

        public virtual void OnClickFunctionButton() {
            // Clearing does not set mRestInput, so following keys append to the empty box.
            tvInput.Text = "";
        }

        public virtual void OnClickConfirm() {
            // Without a callback, confirm just closes the dialog.
            if (mFunctionOK == null) {
                Close();
                return;
            }
            // A false result keeps the dialog open and shows an error hint.
            if (mFunctionOK(tvInput.Text)) {
                Close();
            } else {
                tvHint.Text = $"金额错误，请重新操作";
            }
        }

        public void SetLimit(float limit) {
            mLimitValue = limit;
        }

        public void SetAction(Func<string, bool> fun) {
            mFunctionOK = fun;
        }

        private void EraseToDime() {
            float price = (float)mOrder.getUnpaidPrice();
            // The remainder below 0.1 is the amount to erase: an unpaid 23.47 gives about 0.07.
            float erasePrice = DecimalUtils.Trim(price % 0.1f);
            if (erasePrice > mLimitValue) {
                ToastWaring($"当前员工抹零额度最大为:{mLimitValue}");
                tvInput.Text = mLimitValue.Format();
            } else
                tvInput.Text = erasePrice.Format();
        }

        private void EraseToFiveDime() {
            float price = (float)mOrder.getUnpaidPrice();
            float decimalNumber = DecimalUtils.Trim(price - Math.Truncate(price)); //获得小数点后金额
            // Only a fractional part above 0.5 is reduced to 0.5; at 0.5 or below the box is left
            // unchanged.
            if (!(decimalNumber > 0.5)) {
                return;
            }
            // An unpaid 23.80 has fraction 0.80, so 0.30 is erased.
            float erasePrice = DecimalUtils.Trim(decimalNumber - 0.5);
            if (erasePrice > mLimitValue) {
                ToastWaring($"当前员工抹零额度最大为:{mLimitValue}");
                tvInput.Text = mLimitValue.Format();
            } else
                tvInput.Text = erasePrice.Format();
        }

        private void EraseToYuan() {
            float price = (float)mOrder.getUnpaidPrice();
            // The whole fractional part is erased: an unpaid 23.47 gives 0.47.
            float erasePrice = DecimalUtils.Trim(price % 1);
            if (erasePrice > mLimitValue) {
                ToastWaring($"当前员工抹零额度最大为:{mLimitValue}");
                tvInput.Text = mLimitValue.Format();
            } else
                tvInput.Text = erasePrice.Format();
        }
    }
}
