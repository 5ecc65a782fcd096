/*
 * Dialog for entering a product that has no barcode: the cashier types a price and a count or
 * weight, and confirming builds a Product that is handed to the registered callback. Input arrives
 * from the on-screen keyboard, from typed characters and from hotkeys, and all of it goes through
 * Append and BackSpace into whichever of the two boxes is selected. A toggle switches between a
 * piece-count layout and a weighed layout; in the weighed layout the quantity can also be filled
 * in by scale callbacks. The chosen mode and weight unit are saved on a successful confirm and
 * read back the next time the dialog opens.
 */
using HandyControl.Controls;
using Window = System.Windows.Window;
using Ride.hardware.scale;
using Ride.module.hotkey;
using Ride.module.product.model;
using Ride.view.control.keyboard;
using System;
using System.Collections.Generic;
using System.Windows;
using Ride.util;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using TextBox = HandyControl.Controls.TextBox;

namespace Ride.view.dialog
{
    /// <summary>
    /// CodeLessProDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CodeLessProDialog : BaseDialog, KeyboardEventListener, ScaleWeighListener
    {
        /// <summary>
        /// Callback that receives the finished product; it is invoked only from OnClickConfirm, and
        /// only after validation passes.
        /// </summary>
        public Action<Product> mProduct = null;
        /// <summary>
        /// When true, the next typed character replaces the whole content of the selected box
        /// instead of being appended. SelectInputBox sets it and Append clears it after the first
        /// character.
        /// </summary>
        public bool mRestInput = true;
        private string mDefValue;
        /// <summary>
        /// True for Kg and false for 斤. It decides both the scale conversion in OnGet and the unit
        /// name given to a weighed product.
        /// </summary>
        public bool mIsKg = true;
        /// <summary>
        /// The order of this list defines the cycle that Up and Down walk through.
        /// </summary>
        protected List<TextBox> mListTextBox;
        protected TextBox mCurTextBox;
        protected System.Windows.Media.SolidColorBrush BrushUnselect = new System.Windows.Media.SolidColorBrush
        {
            Color = Colors.LightGray
        };

        protected System.Windows.Media.SolidColorBrush BrushSelect = new System.Windows.Media.SolidColorBrush
        {
            Color = Color.FromRgb(15, 125, 255)
        };

        /// <summary>
        /// The last scale reading and its stability flag. They are written by the scale callbacks
        /// on the UI thread and read by OnClickConfirm.
        /// </summary>
        public float mWeight = 0f;
        public bool isStable = false;


        public CodeLessProDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mListTextBox = new List<TextBox>
            {
                tbPrice, tbNum
            };

            // When nothing is saved yet the unit defaults to Kg; otherwise the stored JSON boolean
            // is used.
            var savedIsKg = LocalData.Get("CODE_LESS_PRO_CASUAL_MODE_IS_KG", "");
            mIsKg = StringExtensions.IsEmpty(savedIsKg) || JsonUtils.FromJson<bool>(savedIsKg, false);

            Map<System.Windows.Input.Key, Action> keyMap = new Map<System.Windows.Input.Key, Action>();

            keyMap.Put(System.Windows.Input.Key.Back, () => { BackSpace(); }, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(System.Windows.Input.Key.Return, () => { OnClickConfirm(); }, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(System.Windows.Input.Key.F11, () => { OnClickFunctionButton(); }, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(System.Windows.Input.Key.Up, () => { Up(); }, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(System.Windows.Input.Key.Down, () => { Down(); }, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(System.Windows.Input.Key.V, () => { SwitchingMode(); }, KeyAlreadyExistAction.REPLACE);

            // Routes Backspace, Return, F11, the arrow keys and V to the same actions as the
            // on-screen controls.
            HotKeyManager.Get().Register(this, keyMap);
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close(); e.Handled = true;
            });

            // Clicking a unit label picks that unit and paints it with the same blue as the
            // selected-box border, greying the other label.
            ViewOnClick.OnClickDown(tbUnit, (sender, e) =>
            {
                mIsKg = true;
                tbUnitJin.Foreground = new System.Windows.Media.SolidColorBrush
                {
                    Color = Colors.Gray
                };

                tbUnit.Foreground = new System.Windows.Media.SolidColorBrush
                {
                    Color = Color.FromRgb(15, 125, 255)
                };
                e.Handled = true;
            });

            ViewOnClick.OnClickDown(tbUnitJin, (sender, e) =>
            {
                mIsKg = false;
                tbUnit.Foreground = new System.Windows.Media.SolidColorBrush
                {
                    Color = Colors.Gray
                };

                tbUnitJin.Foreground = new System.Windows.Media.SolidColorBrush
                {
                    Color = Color.FromRgb(15, 125, 255)
                };
                e.Handled = true;
            });

            // Either box changing recomputes the subtotal, so scale updates written into tbNum
            // refresh the total too.
            tbPrice.TextChanged += (sender, o) =>
            {
                SubTotal();
            };

            tbNum.TextChanged += (sender, o) =>
            {
                SubTotal();
            };

            btCutUnit.Click += (sender, args) =>
            {
                SwitchingMode();
            };
            System.Windows.Input.MouseButtonEventHandler listener = (sender, args) =>
            {
                SelectInputBox((TextBox)sender);
                args.Handled = true;
            };

            foreach (var tb in mListTextBox)
            {
                tb.MouseLeftButtonUp += listener;
            }

            // Starts with the price box selected, so the first keystroke replaces its text.
            SelectInputBox(tbPrice);

            crlKeyboard.SetListener(this);

            crlKeyboard.SetFnText("清空(F11)");

            SetNowMode();
        }

        public void SetNowMode()
        {
            // Only the saved value 重量 changes anything. Because SwitchingMode toggles, one call
            // moves the dialog from the 数量 layout to the 重量 layout.
            string mode = JsonUtils.FromJson<string>(LocalData.Get("CODE_LESS_PRO_MODE", ""), false);

            if (StringExtensions.IsEmpty(mode)) return;

            if (mode.Equals("重量"))
                SwitchingMode();
        }

        private void SwitchingMode()
        {
            // The label text itself is the mode flag; OnClickConfirm and OnGet test the same
            // string.
            if (tbQuantity.Text.Equals("数量"))
            {
                tbQuantity.Text = "重量";
                tbUnit.Text = "Kg";
                tbUnitJin.Visibility = Visibility.Visible;

                // Restores the highlight of whichever unit mIsKg holds, since the unit click
                // handlers only run after a click.
                if (mIsKg)
                {
                    tbUnitJin.Foreground = new System.Windows.Media.SolidColorBrush
                    {
                        Color = Colors.Gray
                    };

                    tbUnit.Foreground = new System.Windows.Media.SolidColorBrush
                    {
                        Color = Color.FromRgb(15, 125, 255)
                    };
                }
                else
                {
                    tbUnit.Foreground = new System.Windows.Media.SolidColorBrush
                    {
                        Color = Colors.Gray
                    };

                    tbUnitJin.Foreground = new System.Windows.Media.SolidColorBrush
                    {
                        Color = Color.FromRgb(15, 125, 255)
                    };
                }

                tbHit.Text = "按V切换成【普通商品】";
                btCutUnit.Content = "切换普通商品";
            }
            else
            {
                // Going back to piece mode resets the quantity to 1.00 and hides the 斤 option.
                // Switching to weight mode leaves tbNum as it was until a scale reading arrives.
                tbQuantity.Text = "数量";
                tbUnit.Text = "件";
                tbUnit.Foreground = new System.Windows.Media.SolidColorBrush
                {
                    Color = Color.FromRgb(15, 125, 255)
                };
                tbUnitJin.Visibility = Visibility.Collapsed;
                tbNum.Text = "1.00";
                tbHit.Text = "按V切换成【称重商品】";
                btCutUnit.Content = "切换称重商品";
            }
        }

        private void SubTotal()
        {
            // Both texts are turned into numbers with the Trim extension, then multiplied and
            // formatted with a ￥ prefix.
            var price = tbPrice.Text.Trim(2);
            var num = tbNum.Text.Trim(5);
            var result = price * num;
            tbCodeLess.Text = "￥ " + result.Format();
        }

        protected void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;

            foreach (TextBox tb in mListTextBox)
            {
                tb.BorderBrush = BrushUnselect;
            }

            et.BorderBrush = BrushSelect;

            // Re-arms replace-on-first-key, so tabbing to a box and typing overwrites it.
            mRestInput = true;
        }

        protected override void OnTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            // Characters typed on a physical keyboard reach the same Append path as on-screen
            // keys.
            base.OnTextInput(e);
            Append(e.Text);
        }

        private void Up()
        {
            var size = mListTextBox.Count;

            if (size == 0)
            {
                return;
            }

            // IndexOf gives -1 when no box is current. It then becomes -2, which wraps to the last
            // box.
            var prev = mListTextBox.IndexOf(mCurTextBox);

            prev--;

            if (prev < 0)
            {
                prev = size - 1;
            }

            SelectInputBox(mListTextBox[prev]);
        }

        protected void Down()
        {
            var size = mListTextBox.Count;

            if (size == 0)
            {
                return;
            }

            // With no current box, -1 becomes 0 and the first box is selected. Moving past the
            // last box also wraps to 0.
            var next = mListTextBox.IndexOf(mCurTextBox);

            next++;

            if (next > size - 1)
            {
                next = 0;
            }

            SelectInputBox(mListTextBox[next]);
        }

        private void Append(string input)
        {
            // Only single characters are accepted, so multi-character text input is dropped.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;

            TextBox et = mCurTextBox;

            if (et is null)
            {
                return;
            }

            var value = et.Text;
            var size = value.Length;
            var isPoint = input.Equals(".");

            // The first key after selection replaces the content, and a leading dot becomes 0.
            if (mRestInput)
            {
                et.Text = isPoint ? "0." : input;
                mRestInput = false;
            }
            else
            {
                var hasPoint = value.Contains(".");
                if (hasPoint)
                {
                    if (isPoint) return;

                    var index = value.IndexOf(".");

                    // This limits input to two decimals. For 12.3 the length is 4 and the dot is
                    // at 2, so 4 - 2 = 2 and a digit is appended; for 12.34 the result is 3, so
                    // further digits are rejected.
                    if (size - index > 2)
                        return;
                }
                else
                {
                    // A dot typed into an empty box becomes 0. rather than a bare dot.
                    if (isPoint && size == 0)
                    {
                        et.Text = "0.";
                        return;
                    }
                }
                var text = value + input;
                et.Text = text;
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
        /// This removes the last character and does nothing on empty text. It does not clear
        /// mRestInput, so after a new selection the next digit still replaces whatever is left.
        /// </summary>
        private void BackSpace()
        {
            if (mCurTextBox is null)
            {
                return;
            }

            var value = mCurTextBox.Text;
            var size = value.Length;

            if (size > 0)
                mCurTextBox.Text = value.Substring(0, size - 1);
        }

        /// <summary>
        /// Bound to F11 and the keyboard's function key, which is labelled 清空(F11).
        /// </summary>
        public virtual void OnClickFunctionButton()
        {
            tbPrice.Text = "";
            tbNum.Text = "";
        }

        public virtual void OnClickConfirm()
        {
            if (mCurTextBox is null)
            {
                return;
            }

            // The price must be present and greater than zero after conversion.
            if (tbPrice.Text.IsEmpty() || tbPrice.Text.Trim(2) <= 0)
            {
                ToastWaring("商品价格错误");
                return;
            }

            var product = new Product
            {
                name = "无码商品",
                price = tbPrice.Text,
                type = tbQuantity.Text.Equals("数量") ? "普通" : "散称",
            };

            float num = tbNum.Text.Trim(3);

            if (product.type.Equals("普通"))
            {
                product.unit_name = "件";
                // Piece goods need a whole count, so 2.5 is rejected here while 2.0 passes.
                if (num % 1 != 0)
                {
                    ToastWaring("普通商品数量必须为整数");
                    return;
                }
            }
            else
            {
                // tbUnit.Text is Kg in weight mode, so the unit name is Kg or 斤.
                product.unit_name = mIsKg ? tbUnit.Text : "斤";
            }

            // When the unit is a weight unit and the scale has reported a positive weight, the
            // scale wins over the typed quantity, but only once the reading is stable.
            if (ProductUtils.isUnitOfWeight(product.unit_name) && mWeight > 0)
            {
                if (!isStable)
                {
                    ToastWaring("重量未稳重");
                    return;
                }

                num = ((double)ProductUtils.getWeightByUnit(mWeight, product.unit_name)).Trim(4);
            }

            // A zero or negative quantity falls back to 1.
            if (num <= 0) num = 1;

            product.num = num.Format3();

            mProduct?.Invoke(product);

            // Mode and unit are saved only here, so cancelling with Esc or the back control keeps
            // the previous preferences.
            LocalData.PutObj("CODE_LESS_PRO_MODE", tbQuantity.Text);
            LocalData.PutObj("CODE_LESS_PRO_CASUAL_MODE_IS_KG", mIsKg);

            Close();
        }

        public void SetListener(Action<Product> listener)
        {
            mProduct = listener;
        }

        public void OnGet(float weight)
        {
            // Scale events are moved onto the UI thread and ignored while the dialog is not the
            // active window.
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                mWeight = weight;
                if (tbQuantity.Text.Equals("数量")) return;

                // The raw reading is divided by 1000 for Kg and by 500 for 斤. For example, 1500
                // gives 1.5 Kg or 3 斤. In piece mode only mWeight is updated.
                tbNum.Text = mIsKg ? (weight / 1000).Format3() : (weight / 500).Format3();
            });
        }

        public void OnKeep(float weight)
        {
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                // Marks the reading as stable so that OnClickConfirm accepts the scale weight.
                isStable = true;
                mWeight = weight;
            });
        }

        public void OnFloating()
        {
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                // A moving reading blocks confirmation of weighed goods until OnKeep fires again.
                isStable = false;
            });
        }

        protected override void AfterInit()
        {
            try
            {
                // Any exception from registering with the scale is caught and dropped, and the
                // dialog stays usable with manual entry.
                ScaleManager.Get().RegisterWatcher(this);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Unregisters so that no scale callbacks reach the closed dialog. Errors here are
                // dropped too, and base.OnClosed still runs.
                ScaleManager.Get().UnregisterWatcher(this, false);
            }
            catch (Exception)
            {
            }
            base.OnClosed(e);
        }
    }
}
