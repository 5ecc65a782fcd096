/*
 * Lets the user set either a safe-stock warning or an expiry warning for one product, typing
 * numbers on an on-screen keypad and posting them to the server. InitData builds the list of three
 * input boxes and registers the dialog as the keypad's listener. InitView iterates that list, so
 * it depends on InitData having run; it wires the clicks, picks the warning mode and fills the
 * boxes from the product. The box chosen by SelectInputBox is shared state: the keypad callbacks
 * edit only that box. OnClickConfirm checks which toggle is on to decide which request to send,
 * and it closes the dialog only after a successful reply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ride.module.hotkey;
using Ride.module.product.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.control.keyboard;
using Result = Ride.net.Result;

namespace Ride.view.dialog
{
    /// <summary>
    /// EarlyWarningDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EarlyWarningDialog : BaseDialog, KeyboardEventListener
    {
        /// <summary>
        /// An empty value lets the user switch between both modes. "库存" opens the stock mode with
        /// the switcher hidden, and any other non-empty value opens the expiry mode with the
        /// switcher hidden.
        /// </summary>
        private string mType = "";
        private Product mProduct;
        /// <summary>
        /// Target of keypad input. It stays null until SelectInputBox runs, and while it is null
        /// Append and OnClickBackspace do nothing.
        /// </summary>
        private TextBox mCurTextBox;
        private List<TextBox> mListTextBox;

        /// <summary>
        /// Border for the input boxes that are not receiving keypad input; the brush below marks
        /// the active one.
        /// </summary>
        private SolidColorBrush BrushUnselect = new SolidColorBrush
        {
            Color = Colors.LightGray,
        };

        private SolidColorBrush BrushSelect = new SolidColorBrush
        {
            Color = Color.FromRgb(1, 190, 108),
        };

        private bool mRestInput = true;

        public EarlyWarningDialog(Product pro, Window window, string type = "") : base(window)
        {
            mProduct = pro;
            mType = type;
            InitializeComponent();
            
        }

        protected override void InitData()
        {
            // The order of this list does not matter. It is used to reset every border and to
            // attach the same mouse handler to each box.
            mListTextBox = new List<TextBox>
            {
                tbSafeStock, tbQgpDay, tbWarnInAdvance
            };
            crlKeyboard.SetListener(this);
        }

        public override void InitView()
        {
            FullScreen(false);

            // Both close icons and the Esc area dismiss the dialog without sending anything.
            ViewOnClick.OnClickDown(gClosed1, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(gClosed2, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(bdOnEsc, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(bdOnEnter, (sender, e) =>
            {
                OnClickConfirm();
                e.Handled = true;
            });

            // Clicking a toggle always goes through InStockWarn or PastDueWarn, which force that
            // toggle on and the other off. Clicking the toggle that is already on therefore keeps
            // it on, and exactly one mode stays active.
            this.tbInStockWarn.Click += (sender, args) =>
            {
                InStockWarn();
                args.Handled = true;
            };

            this.tbPastDueWarn.Click += (sender, args) =>
            {
                PastDueWarn();
                args.Handled = true;
            };

            // A single handler is shared by all three boxes. The cast works because it is attached
            // only to the TextBoxes in mListTextBox.
            MouseButtonEventHandler eventHandler = (sender, args) =>
            {
                SelectInputBox(sender as TextBox);
                args.Handled = true;
            };

            foreach (var item in mListTextBox)
            {
                item.MouseLeftButtonDown += eventHandler;
            }

            if (this.mType.NotEmpty())
            {
                gSelectedInfo.Visibility = Visibility.Collapsed;
                if (this.mType.Equals("库存"))
                {
                    InStockWarn();
                }
                else
                {
                    PastDueWarn();
                }
            }
            else
            {
                InStockWarn();

            }

            this.tbProName.Text = mProduct?.name;
            this.tbBarCode.Text = mProduct?.bar_code;
            this.tbWarnInAdvance.Text = mProduct?.overdue_warn_days ?? "";
            this.tbQgpDay.Text = mProduct?.qgp ?? "";
            this.tbSafeStock.Text = mProduct?.stock_bottom ?? "";
            this.tbSpe.Text = "规格:" + mProduct?.spe;
            this.tbProStock.Text = mProduct?.curr_stock ?? "";
            // The production date is applied only when it parses exactly as yyyy-MM-dd. Any other
            // format leaves the picker unchanged.
            string _produceDate = mProduct?.produce_date;
            if (_produceDate.NotEmpty())
            {
                DateTime _parseDate;
                if (DateTime.TryParseExact(_produceDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out _parseDate))
                {
                    this.DatePicker.SelectedDate = _parseDate;
                }
            }


        }

        /// <summary>
        /// Clears the highlight from every box before marking the chosen one, so only one box shows
        /// as selected. A null argument throws when the border is set.
        /// </summary>
        private void SelectInputBox(TextBox et)
        {
            this.mCurTextBox = et;
            foreach (var item in mListTextBox)
            {
                item.BorderBrush = BrushUnselect;
            }
            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }

        /// <summary>
        /// Switches to stock mode: the safe-stock box gets keypad focus and only the safe-stock
        /// panel is shown.
        /// </summary>
        private void InStockWarn()
        {
            SelectInputBox(this.tbSafeStock);
            this.tbInStockWarn.IsChecked = true;
            this.tbPastDueWarn.IsChecked = false;
            this.spExpiredWarnInfo.Visibility = Visibility.Collapsed;
            this.spSafeStock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches to expiry mode: the shelf-life box gets keypad focus and only the expiry panel
        /// is shown.
        /// </summary>
        private void PastDueWarn()
        {
            SelectInputBox(this.tbQgpDay);
            this.tbPastDueWarn.IsChecked = true;
            this.tbInStockWarn.IsChecked = false;
            this.spExpiredWarnInfo.Visibility = Visibility.Visible;
            this.spSafeStock.Visibility = Visibility.Collapsed;
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        /// <summary>
        /// Decimal points are not accepted, so the dot key does nothing. Append also rejects ".".
        /// </summary>
        public void OnClickDot()
        {
        }

        /// <summary>
        /// Removes the last character of the active box. An empty box or no active box is left
        /// untouched.
        /// </summary>
        public void OnClickBackspace()
        {
            var et = mCurTextBox;
            if (et == null) return;
            string content = et.Text;
            int length = content.Length;
            if (length > 0)
                et.Text = content.Substring(0, length - 1);
        }

        public void OnClickFunctionButton()
        {
        }

        /// <summary>
        /// The branch is chosen by the stock toggle. An empty required field shows a warning and
        /// returns with the dialog still open. The request is synchronous, and a server failure
        /// shows the server's message without closing. An exception leaves the dialog open with no
        /// message.
        /// </summary>
        public void OnClickConfirm()
        {
            ParamsMap mParams = Map();
            Result.BaseResult result = null;
            if (this.tbInStockWarn.IsChecked.GetValueOrDefault())
            {
                string _stockBottom = this.tbSafeStock.Text;
                if (_stockBottom.IsEmpty())
                {
                    Toast.WaringGlobal("请填写预警库存", 2);
                    return;
                }

                mParams.Put("proid", mProduct.proid);
                mParams.Put("stock_bottom", _stockBottom);
                try
                {
                    result = HttpRequester.PostSync<Result.BaseResult>(ApiClient.SET_PRODUCT_STOCK_WARN, mParams);
                    if (result.IsSucceed())
                    {
                        Toast.SuccessGlobal("设置成功", 2);
                        Close();
                    }
                    else
                    {
                        Toast.WaringGlobal(result.getErrMsg(), 2);
                    }
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                string _qgp = this.tbQgpDay.Text;
                if (_qgp.IsEmpty())
                {
                    Toast.WaringGlobal("请填写保质期", 2);
                    return;
                }

                string _warnDate = this.tbWarnInAdvance.Text;
                if (_warnDate.IsEmpty())
                {
                    Toast.WaringGlobal("请填写预警天数", 2);
                    return;
                }

                // The production date is sent only when the picker holds one. Shelf life and
                // warning days are always required.
                if (this.DatePicker.SelectedDate.HasValue)
                {
                    DateTime _produceDate = this.DatePicker.SelectedDate.Value;
                    string _formatDate = DateUtils.SimpleFormat(_produceDate);
                    mParams.Put("produce_date", _formatDate);
                }

                mParams.Put("proid", mProduct.proid);
                mParams.Put("qgp", _qgp);
                mParams.Put("warn_date", _warnDate);

                try
                {
                    result = HttpRequester.PostSync<Result.BaseResult>(ApiClient.SET_PRODUCT_EXPIRE_WARN, mParams);
                    if (result.IsSucceed())
                    {
                        Toast.SuccessGlobal("设置成功", 2);
                        Close();
                    }
                    else
                    {
                        Toast.WaringGlobal(result.getErrMsg(), 2);
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Accepts only single-character input and caps the active box at 8 characters. For
        /// example, a box holding "12345678" ignores any further digits.
        /// </summary>
        private void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            var et = mCurTextBox;
            if (et == null) return;
            String content = et.Text;
            int length = content.Length;
            int maxNumber = 8;
            if (length >= maxNumber) return;

            bool isZero = input.Equals(".");
            if (isZero) return;
            et.Text = content + input;
        }
    }
}
