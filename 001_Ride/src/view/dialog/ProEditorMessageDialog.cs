/*
 * Edits one order line, covering quantity, unit price, discount percentage, subtotal, sale staff
 * and gift status, in a modal dialog that hands the edited line back through a callback.
 * Keystrokes from the physical keyboard, the on-screen keypad and the registered hotkeys all go to
 * the currently selected box through Append and BackSpace. TextChanged handlers keep price,
 * discount and subtotal consistent, and each one acts only while its own box is selected. On
 * confirm, permission, password, cost-price and promotion rules are checked, the line is changed
 * in place, the price may be saved to the server and local product pool, and then the callback
 * fires. A scale can feed weights into the quantity once SetSecal registers the dialog as a
 * watcher.
 */
using Ride.hardware.scale;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.order;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog.InputDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ride.view.dialog
{
    /// <summary>
    /// ProEditorMessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ProEditorMessageDialog : BaseDialog, KeyboardMoreFunctionListener, ScaleWeighListener
    {
        /// <summary>
        /// When true, the next typed character replaces the selected box's text instead of
        /// appending to it. SelectInputBox sets it, and the first Append clears it.
        /// </summary>
        public bool mRestInput = true;

        /// <summary>
        /// Staff list filled in InitData and bound to the sale-staff popup list in InitView.
        /// </summary>
        private List<Staff>                     mListStaff;
        /// <summary>
        /// Receives the edited line on confirm, on gift marking, or when the right to change
        /// product data is refused. It is set through SetListener.
        /// </summary>
        public Action<OrderPro>                 mProduct;
        /// <summary>
        /// The four editable boxes, used to reset highlight colours and to attach the shared
        /// mouse-down handler.
        /// </summary>
        protected List<TextBox>                 mListTextBox;
        /// <summary>
        /// Box that receives input. The TextChanged handlers compare against it, so a value written
        /// into another box by code does not trigger that box's own recalculation.
        /// </summary>
        protected TextBox                       mCurTextBox;
        /// <summary>
        /// Line being edited. It is changed in place, so edits are visible to the caller even
        /// before the callback runs.
        /// </summary>
        private OrderPro                        mOrderPro;
        /// <summary>
        /// Unit price at open and the base for discount percentages. For example, a base of 20 with
        /// a typed price of 15 gives a discount of 75. It also decides whether the price changed on
        /// confirm.
        /// </summary>
        private float                           mOrderProPrice;
        /// <summary>
        /// Quantity at open. It caps refund quantities and detects quantity changes on confirm.
        /// </summary>
        private float                           mOrderProNum;
        /// <summary>
        /// Names the box to preselect. The value 退货 also blocks gift marking.
        /// </summary>
        private string                          SelectedType = "";
        /// <summary>
        /// Set only after the scale watcher registered without error. It controls unregistering on
        /// close and the stability check on confirm.
        /// </summary>
        public bool isOpen = false;

        /// <summary>
        /// Highlight colours. Quantity, unit price and discount each get their own colour, and the
        /// subtotal box gets a dark border with normal text.
        /// </summary>
        private SolidColorBrush BrushUnselect       = new SolidColorBrush { Color = Colors.LightGray };
        private SolidColorBrush BrushSelect         = new SolidColorBrush { Color = Color.FromRgb(30, 48, 72) };
        private SolidColorBrush ForegroundUnSelect  = new SolidColorBrush { Color = Color.FromRgb(68, 68, 68) };
        private SolidColorBrush ForegroundSelect1   = new SolidColorBrush { Color = Color.FromRgb(2, 180, 94) };
        private SolidColorBrush ForegroundSelect2   = new SolidColorBrush { Color = Color.FromRgb(249, 168, 38) };
        private SolidColorBrush ForegroundSelect3   = new SolidColorBrush { Color = Color.FromRgb(21, 119, 255) };

        /// <summary>
        /// The line argument has a null default but is dereferenced immediately, so callers must
        /// pass one.
        /// </summary>
        public ProEditorMessageDialog(Window owner = null , OrderPro pro = null, string type = "")
            : base(owner)
        {
            this.mOrderPro = pro;
            this.SelectedType = type;
            // Uses the original price for lines flagged IsOriginalPrice, and otherwise the
            // displayed single price trimmed to two decimals.
            this.mOrderProPrice = pro.IsOriginalPrice ? pro.OriginalPrice : DecimalUtils.Trim(pro.UIRealSinglePrice, 2);
            this.mOrderProNum = pro.Num;
            InitializeComponent();
        }

        /// <summary>
        /// Must run before InitView, which binds mListStaff and iterates mListTextBox.
        /// </summary>
        protected override void InitData()
        {
            this.mListStaff = ShopConfigUtils.Get().GetStaffList();
            this.mListTextBox = new List<TextBox>() { tbQuantity, tbUnitPrice, tbDiscount, tbTotalPrice };


            // REPLACE overrides any existing binding for the same key within this map. The
            // sale-staff key comes from the configured pay shortcuts.
            PayShotCut shotCut = PayShotCut.Get();
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Back,   BackSpace, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F1,     ChangeSwitchStatus, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Left,   Left, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Right,  Right, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter,  OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            map.Put(shotCut.SelectSaleStaff, OnClickSaleStaff, KeyAlreadyExistAction.REPLACE);
            // WPF reports F10 as Key.System, so the same action is also bound to that key.
            if (shotCut.SelectSaleStaff == Key.F10) map.Put(Key.System, OnClickSaleStaff, KeyAlreadyExistAction.REPLACE);  //兼容某些键盘
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            this.tbProName.Text = mOrderPro.Name;
            this.tbPriceInfo.Text = "单价(" + mOrderPro.UnitName + ")";
            // Lines whose IsCurrentPrices is "Y" are labelled as time-priced items.
            if (mOrderPro.IsCurrentPrices.Equals("Y")) tbProName.Text = mOrderPro.Name + "(时价商品)";

            this.tvStaffName.Text = mOrderPro.SaleStaff == null ? "选择导购员" : mOrderPro.SaleStaff.name;

            this.tbUnitPrice.Text = DecimalUtils.Format(mOrderProPrice);
            // Refund lines cannot edit the discount. This also blocks gift marking, which checks
            // tbDiscount.IsEnabled.
            if(mOrderPro.IsRefundPro)  this.tbDiscount.IsEnabled = false;
            this.tbTotalPrice.Text = mOrderPro.UIRealPrice;
            this.tbQuantity.Text   = mOrderPro.UINum;
            // A stored rate below 1 is shown as a percentage, so 0.85 shows as 85.
            if (mOrderPro.DiscountRate < 1)
            {
                this.tbDiscount.Text = DecimalUtils.Format(mOrderPro.DiscountRate * 100);
            }
            else
            {
                // Without a stored discount, the percentage comes from the base price against the
                // catalog price. A base of 8 against a catalog price of 10 gives 80, and a catalog
                // price of 0 shows 100.
                ProPool.Get().FindProByCode(mOrderPro.Barcode, result =>
                {
                    if (result.IsSucceed)
                    {
                        // Uses the first product returned for the barcode.
                        Product pro = result.Data.ProList[0];
                        float trimedProPrice = DecimalUtils.Trim(pro.price, 2);
                        this.tbDiscount.Text = trimedProPrice > 0 ? DecimalUtils.Format(mOrderProPrice / DecimalUtils.Trim(pro.price, 2) * 100) : DecimalUtils.Format(100);
                    }
                    else
                    {
                        this.tbDiscount.Text = DecimalUtils.Format(mOrderPro.DiscountRate * 100);
                    }
                });
            }

            lvSaleStaff.ItemsSource = mListStaff;
            lvSaleStaff.SelectedIndex = 0;
            // Maps the clicked element to its list item container, so clicks outside an item are
            // ignored. A hit sets the staff immediately.
            lvSaleStaff.PreviewMouseLeftButtonUp += (o, e) => {
                var item = ItemsControl.ContainerFromElement(lvSaleStaff, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                Staff selected = item.DataContext as Staff;
                if (selected != null) SelectSaleStaff(selected);
                e.Handled = true;
            };

            // Both back controls close without invoking the callback, although a sale staff chosen
            // earlier has already been written to the line.
            ViewOnClick.OnClickDown(Back, (sender, e) =>
            {
                this.Close();
                e.Handled = true;
            });

            ViewOnClick.OnClickDown(tbBack, (sender, e) =>
            {
                this.Close();
                e.Handled = true;
            });

            // Recomputes the subtotal on every quantity change, including weights written by the
            // scale.
            this.tbQuantity.TextChanged += (sender, e) =>
            {
                this.RefreshUI();
                e.Handled = true;
            };

            this.tbUnitPrice.TextChanged += (sender, e) =>
            {
                // Refund lines never derive a discount from the unit price.
                if (mCurTextBox != tbUnitPrice || mOrderPro.IsRefundPro) return;
                string inputPrice = this.tbUnitPrice.Text;
                // A trailing dot means the number is still being typed, so no recalculation
                // happens yet.
                if (inputPrice.Length > 0 && inputPrice.Last().ToString().Equals(".")) return;//not finish input
                // Discount = typed price / base price × 100. A base price of 0 shows 100.
                this.tbDiscount.Text = mOrderProPrice == 0 ? DecimalUtils.Format(100) : DecimalUtils.Format(DecimalUtils.Trim(inputPrice, 2) / mOrderProPrice * 100);
                this.RefreshUI();
                e.Handled = true;
            };

            this.tbDiscount.TextChanged += (sender, e) =>
            {
                if (mCurTextBox != tbDiscount) return;
                string inputPrice = this.tbDiscount.Text;
                if (inputPrice.Length > 0 && inputPrice.Last().ToString().Equals(".")) return;//not finish input
                // Unit price = base × discount / 100, so 80% of 20 gives 16. Writing tbUnitPrice
                // does not loop back because its handler requires that box to be selected.
                this.tbUnitPrice.Text = DecimalUtils.Format(mOrderProPrice * DecimalUtils.Trim(inputPrice, 2) / 100);
                this.RefreshUI();
                e.Handled = true;
            };

            this.tbTotalPrice.TextChanged += (sender, e) =>
            {
                
                // Typing a subtotal back-solves the unit price and discount. RefreshUI is not
                // called here, because it would overwrite the subtotal being typed.
                if (mCurTextBox != tbTotalPrice || mOrderPro.IsRefundPro) return;
                string totalPrice =  this.tbTotalPrice.Text;
                string quantity = this.tbQuantity.Text;
                // Unit price = subtotal / quantity, with the quantity read to three decimals. For
                // example, 30 over 2 gives 15.
                this.tbUnitPrice.Text   = DecimalUtils.Format(DecimalUtils.Trim(totalPrice, 2) / DecimalUtils.Trim(quantity, 3));
                this.tbDiscount.Text    = mOrderProPrice == 0 ? DecimalUtils.Format(100) : DecimalUtils.Format(DecimalUtils.Trim(this.tbUnitPrice.Text, 2) / mOrderProPrice * 100);
                e.Handled = true;
            };

            // Clicking the staff label toggles the sale staff; see OnClickSaleStaff.
            ViewOnClick.OnClickDown(this.tvStaffName, (sender, e) =>
            {
                OnClickSaleStaff();
                e.Handled = true;
            });

            // Selecting a box by mouse goes through SelectInputBox. Marking the event handled
            // keeps focus handling with the dialog.
            MouseButtonEventHandler mouseDown = (sender, args) =>
            {
                this.SelectInputBox((TextBox)sender);
                args.Handled = true;
            };

            foreach (TextBox tb in mListTextBox)
            {
                tb.MouseLeftButtonDown += mouseDown;
            }

            // Labels the keypad function buttons as backspace, cancel and gift, and the lower-left
            // key as "00".
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFristFnText("退格");
            crlKeyboard.SetSecondFnText("取消");
            crlKeyboard.SetTirdlyFnText("赠送");
            crlKeyboard.SetLeftLowerFnTextAndFontSize("00", 30);

            // Selects the box named by SelectedType. Any other non-empty value, such as 退货, leaves
            // no box selected. An empty value selects the quantity.
            if (StringExtensions.NotEmpty(SelectedType))
            {
                switch (SelectedType)
                {
                    case "数量":
                        this.SelectInputBox(this.tbQuantity);
                        break;
                    case "单价":
                        this.SelectInputBox(this.tbUnitPrice);
                        break;
                    case "小计":
                        this.SelectInputBox(this.tbTotalPrice);
                        break;
                    case "折扣":
                        this.SelectInputBox(this.tbDiscount);
                        break;
                }
            }
            else
            {
                this.SelectInputBox(this.tbQuantity);
            }
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            // Moves focus to the keypad control after base initialization.
            this.crlKeyboard.Focus();
        }

        /// <summary>
        /// Registers with the scale. isOpen stays false if registration throws, and the dialog then
        /// works without weight input.
        /// </summary>
        public void SetSecal()
        {
            try
            {
                ScaleManager.Get().RegisterWatcher(this, false);
                isOpen = true;
            }
            catch (Exception)
            {
                
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Unregisters only when SetSecal succeeded.
                if (isOpen) ScaleManager.Get().UnregisterWatcher(this, false);
            }
            catch (Exception)
            {

            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Restricts editing to quantity and swaps the header panel.
        /// </summary>
        public void SetUnused()
        {
            this.tbUnitPrice.IsEnabled = this.tbDiscount.IsEnabled = this.tbTotalPrice.IsEnabled = false;
            this.gTopInfo1.Visibility = Visibility.Collapsed;
            this.gTopInfo2.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Blocks quantity and subtotal edits and moves selection to the unit price. That move is
        /// refused for lines that cannot be discounted.
        /// </summary>
        public void SetUnusedCount()
        {
            this.tbQuantity.IsEnabled = this.tbTotalPrice.IsEnabled = false;
            this.gTopInfo1.Visibility = Visibility.Collapsed;
            this.gTopInfo3.Visibility = Visibility.Visible;
            this.SelectInputBox(tbUnitPrice);
        }
        /// <summary>
        /// For lines marked un-discountable, any box other than quantity is refused with a warning,
        /// and the previous selection stays.
        /// </summary>
        protected void SelectInputBox(TextBox et)
        {
            if (et != this.tbQuantity && mOrderPro.IsUnDiscount())
            {
                this.ToastWaring("该商品为强制不打折商品，不可更改折扣与单价", 2);
                return;
            }
            mCurTextBox = et;
            // Clears every box's highlight before colouring the chosen one.
            foreach (TextBox box in mListTextBox)
            {
                box.BorderBrush = BrushUnselect;
                box.Foreground = ForegroundUnSelect;
            }
            if (et == this.tbQuantity)
            {
                et.BorderBrush = ForegroundSelect1;
                et.Foreground = ForegroundSelect1;
            }
            else if (et == this.tbUnitPrice)
            {
                et.BorderBrush = ForegroundSelect2;
                et.Foreground = ForegroundSelect2;
            }
            else if (et == this.tbDiscount)
            {
                et.BorderBrush = ForegroundSelect3;
                et.Foreground = ForegroundSelect3;
            }
            else
            {
                et.BorderBrush = BrushSelect;
                et.Foreground = ForegroundUnSelect;
            }
            // The first character typed after selecting a box replaces its content.
            mRestInput = true;
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Only single characters are appended; longer composition text is dropped by Append.
            Append(e.Text);
        }

        /// <summary>
        /// Appends one character to the selected box, with at most 8 characters and one dot.
        /// Quantity keeps up to three decimals, while prices and discount keep two.
        /// </summary>
        private void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            TextBox tb = mCurTextBox;
            if (tb == null) return;
            string current = tb.Text;
            int curLen = current.Length;
            int maxLen = 8;
            // The length limit applies before any other rule, even in replace mode.
            if (curLen >= maxLen) return;
            bool isInputDot = input.Equals(".");
            if (mRestInput)
            {
                // In replace mode a dot becomes "0.". Each write fires the box's TextChanged
                // handler.
                tb.Text = isInputDot ? "0." : input;
                mRestInput = false;
            }
            else
            {
                bool haveDot = current.Contains(".");
                if (haveDot)
                {
                    if (isInputDot) return;
                    int dot = current.IndexOf(".");
                    if (mCurTextBox == tbQuantity)
                    {
                        // Quantity "1.25" has length 4 and its dot at index 1, so 4 − 1 = 3 still
                        // allows "1.253". At "1.253" the result is 4, and further digits are
                        // refused.
                        if (curLen - dot > 3) return;
                    }
                    else
                    {
                        // Price "1.2" gives 3 − 1 = 2, which allows "1.25". At "1.25" the result
                        // is 3, so a third decimal is refused.
                        if (curLen - dot > 2) return;
                    }

                }
                else
                {
                    // A dot typed into an emptied box becomes "0.".
                    if (isInputDot && curLen == 0)
                    {
                        tb.Text = "0.";
                        return;
                    }
                }
                string newStr = current + input;
                tb.Text = newStr;
            }

        }

        /// <summary>
        /// Closes the staff popup first if it is open, otherwise the dialog. Returns true in both
        /// cases.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            if (Pop.IsOpen)
            {
                this.Pop.IsOpen = false;
            }
            else
            {
                this.Close();
            }
            return true;
        }

        #region KeyboardMoreFunctionListener
        public void OnClickNum(string num)
        {
            this.Append(num);
        }

        public void OnClickDot()
        {
            this.Append(".");
        }

        /// <summary>
        /// Appends two zeros one at a time. Right after selecting a box, the first "0" replaces the
        /// text and the second extends it to "00".
        /// </summary>
        public void OnClickLeftLowerFn()
        {
            this.Append("0");
            this.Append("0");
        }

        public void OnClickFristFunctionButton()
        {
            this.BackSpace();
        }

        public void OnClickSecondFunctionButton()
        {
            // Cancels without invoking the callback.
            this.Close();
        }

        public void OnClicktTirdlyFunctionButton()
        {
            // Gift marking is blocked when the discount box is disabled, which covers refund lines
            // and SetUnused, for refund lines, and when opened for a return.
            if (!this.tbDiscount.IsEnabled || mOrderPro.IsRefundPro) return;
            if (StringExtensions.NotEmpty(SelectedType) && SelectedType.Equals("退货")) return;

            // After confirmation, only IsGift and GiftFrom are set. Values typed into the boxes
            // are not applied on this path, and the report uses the line's current Num.
            this.AlertDialog("确定将此商品设为赠送商品吗", () =>
            {
                // Without the gift right, an authorization dialog runs the same marking once the
                // right is granted.
                if (AuthManager.Get().able("赠品"))
                {
                    mOrderPro.IsGift = true;
                    mOrderPro.GiftFrom = "普通赠送";
                    Reporter.Get().SetProAsGift(string.Format("设为赠品，商品{0}，条码：{1}，数量{2}", mOrderPro.Name, mOrderPro.Barcode, mOrderPro.Num));
                    this.mProduct?.Invoke(mOrderPro);
                    this.Close();
                }
                else
                {
                    ApplyForRightDialog dialog2 = new ApplyForRightDialog(this, "赠品");
                    dialog2.SetListener(param =>
                    {
                        mOrderPro.IsGift = true;
                        mOrderPro.GiftFrom = "普通赠送";
                        Reporter.Get().SetProAsGift(string.Format("设为赠品，商品{0}，条码：{1}，数量{2}", mOrderPro.Name, mOrderPro.Barcode, mOrderPro.Num));
                        this.mProduct?.Invoke(mOrderPro);
                        this.Close();
                    });
                    dialog2.ShowDialog();
                }
            });
        }
        #endregion

        #region KeyTransListener

        /// <summary>
        /// 按键操作光标左移
        /// </summary>
        private void Left()
        {
            // Left cycles quantity → discount → unit price → quantity. The selection stays if the
            // target box is disabled, and nothing moves from the subtotal box.
            if (mCurTextBox == null) return;
            if(mCurTextBox == tbQuantity)
            {
                if (this.tbDiscount.IsEnabled) this.SelectInputBox(tbDiscount);
                return;
            }else if(mCurTextBox == tbUnitPrice)
            {
                if (this.tbQuantity.IsEnabled) this.SelectInputBox(tbQuantity);
                return;
            }
            else if (mCurTextBox == tbDiscount)
            {
                if (this.tbUnitPrice.IsEnabled) this.SelectInputBox(tbUnitPrice);
                return;
            }
        }

        /// <summary>
        /// 按键操作光标右移
        /// </summary>
        private void Right()
        {
            // Right cycles quantity → unit price → discount → quantity, skipping disabled targets
            // in the same way as Left.
            if (mCurTextBox == null) return;
            if (mCurTextBox == tbQuantity)
            {
                if (this.tbUnitPrice.IsEnabled) this.SelectInputBox(tbUnitPrice);
                return;
            }
            else if (mCurTextBox == tbUnitPrice)
            {
                if (this.tbDiscount.IsEnabled) this.SelectInputBox(tbDiscount);
                return;
            }
            else if (mCurTextBox == tbDiscount)
            {
                if (this.tbQuantity.IsEnabled) this.SelectInputBox(tbQuantity);
                return;
            }
        }

        private void ChangeSwitchStatus()
        {
            // F1 toggles whether a confirmed price change is also saved to the product data.
            this.tbUpdataPrice.IsChecked = !this.tbUpdataPrice.IsChecked;
        }

        /// <summary>
        /// Removes the last character without changing replace mode.
        /// </summary>
        private void BackSpace()
        {
            if (mCurTextBox == null) return;
            string current = mCurTextBox.Text;
            int curLen = current.Length;
            if (curLen > 0) mCurTextBox.Text = current.Substring(0, curLen - 1);
        }

        /// <summary>
        /// Validates every change on the boxes before writing them to the line. Any failed check
        /// returns and leaves the dialog open.
        /// </summary>
        public virtual void OnClickConfirm()
        {
            // Enter while the staff popup is open picks the highlighted staff instead of
            // confirming.
            if (this.Pop.IsOpen)
            {
                SelectSaleStaff((Staff)this.lvSaleStaff.SelectedItem);
                return;
            }
            OrderPro pro = this.mOrderPro;
            // Quantity is read to three decimals. Refund lines may be zero or negative here.
            float quantity = DecimalUtils.Trim(this.tbQuantity.Text, 3);
            if (quantity <= 0 && !pro.IsRefundPro)
            {
                this.ToastWaring("商品数量错误",2);
            }
            else if (isOpen && !isStable && mWeight > 0)
            {
                this.ToastWaring("称重未稳定", 2);
            }
            else 
            {
                // In a refund order, a refund line only checks that the quantity does not exceed
                // the sold quantity. The negative sign is applied near the end.
                if (pro.IsRefundPro && OrderManager.Get().GetOrder().IsRefundOrder())
                {
                    if (DecimalUtils.Trim(this.tbQuantity.Text, 3) > Math.Abs(mOrderProNum))
                    {
                        this.ToastWaring("退货数量不能大于售卖数量", 2);
                        return;
                    }
                }
                else
                {
                    // Quantity checks and permissions run only when the quantity differs from the
                    // opening value by at least 0.0001.
                    if (Math.Abs(DecimalUtils.Trim(this.tbQuantity.Text, 3) - mOrderProNum) >= 0.0001)
                    {
                        switch (pro.Type)
                        {
                            case "散称":
                                // Loose items sold by weight unit keep their quantity unless the
                                // common setting allows changes.
                                if (ProductUtils.isUnitOfWeight(pro.UnitName) && !GlobalSetting.Get().CommonSetting.AllowLooseProChangeNum)
                                {
                                    this.ToastWaring("散称称重商品不能修改数量", 2);
                                    return;
                                }
                                break;
                            case "普通":
                                // Ordinary items with a non-weight unit need a whole number; see
                                // IsInteger.
                                if (!ProductUtils.isUnitOfWeight(pro.UnitName) && !IsInteger(this.tbQuantity.Text))
                                {
                                    this.ToastWaring("普通商品修改数量只能为整数", 2);
                                    return;
                                }
                                break;
                        }
                        // Limits are measured against OriginalNum, not the quantity at open. With
                        // OriginalNum 2 and an allowed increase of 3, a quantity of 6 is refused
                        // and the message names 5.
                        if (quantity > pro.OriginalNum)//增加数量
                        {
                            if (AuthManager.Get().able("增加商品数量", true))
                            {
                                float max = AuthManager.Get().getMaxOrMinNum("增加商品数量");
                                if (quantity - pro.OriginalNum > max)
                                {
                                    this.AlertDialog(string.Format("该员工增加商品数量最高为{0}", (pro.OriginalNum + max)));
                                    return;
                                }
                            }
                            else
                            {
                                // The authorization listener records the granted maximum increase,
                                // defaulting to 100 when empty. ShowDialog blocks, so both locals
                                // are read after the dialog closes. If no grant arrives, maxNum
                                // stays 0 and the method returns without an alert.
                                bool comeOn = false;
                                float maxNum = 0;
                                ApplyForRightDialog dialog2 = new ApplyForRightDialog(this, "增加商品数量");
                                dialog2.SetListener(param =>
                                {
                                    comeOn = true;
                                    maxNum = param.IsEmpty() ? 100 : DecimalUtils.Trim(param, 3);
                                    if (quantity - pro.OriginalNum > maxNum) comeOn = false;
                                });
                                dialog2.ShowDialog();
                                if (!comeOn)
                                {
                                    if (maxNum == 0) return;
                                    this.AlertDialog(string.Format("该员工增加商品数量最高为{0}", pro.OriginalNum + maxNum));
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (AuthManager.Get().able("减少商品数量", true))
                            {
                                float min = AuthManager.Get().getMaxOrMinNum("减少商品数量");
                                // min is the allowed reduction. With OriginalNum 10 and min 3,
                                // quantities below 7 are refused. The floor shown never goes below
                                // 0.
                                if (pro.OriginalNum - min > quantity)
                                {
                                    float minNum = (pro.OriginalNum - min) < 0 ? 0 : (pro.OriginalNum - min);
                                    this.AlertDialog(string.Format("该员工减少商品数量最低为{0}", minNum));
                                    return;
                                }
                            }
                            else
                            {
                                bool comeOn = false;
                                float quantityMin = 0;
                                ApplyForRightDialog dialog2 = new ApplyForRightDialog(this, "减少商品数量");
                                dialog2.SetListener(param =>
                                {
                                    comeOn = true;
                                    float num = param.IsEmpty() ? 100 : DecimalUtils.Trim(param, 3);
                                    if (pro.OriginalNum - num > quantity)
                                    {
                                        comeOn = false;
                                        // quantityMin also stays 0 when no grant arrives or when
                                        // the floor clamps to 0. In both cases the method returns
                                        // without an alert.
                                        quantityMin = (pro.OriginalNum-num) < 0 ? 0 : (pro.OriginalNum-num);
                                    }
                                });
                                dialog2.ShowDialog();
                                if (!comeOn)
                                {
                                    if (quantityMin == 0) return;
                                    this.AlertDialog(string.Format("该员工减少商品数量最低为{0}", quantityMin));
                                    return;
                                }
                            }
                        }

                        // For weight units with a live scale weight, the scale reading converted
                        // to the line's unit, at four decimals, replaces the typed quantity.
                        if (ProductUtils.isUnitOfWeight(pro.UnitName) && mWeight>0) quantity = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, pro.UnitName), 4);
                        Reporter.Get().modifyOrderProNum(pro, pro.Num, quantity);
                        pro.Num = quantity;
                    }
                }
                
                // Price changes beyond 0.01 from the base need the 单品打折 right, either held or
                // granted through authorization.
                if (Math.Abs(DecimalUtils.Trim(this.tbUnitPrice.Text, 2) - mOrderProPrice) > 0.01)
                {
                    bool isHasAuth = true;
                    bool isApplyAuth = false;
                    if (!AuthManager.Get().able("单品打折"))
                    {
                        isHasAuth = false;
                        ApplyForRightDialog dialog2 = new ApplyForRightDialog(this, "单品打折");
                        dialog2.SetListener(param =>
                        {
                            if (param.IsEmpty())
                            {
                                param = "10";
                            }
                            // A granted value is a minimum discount in tenths, and an empty value
                            // counts as 10. For example, "8" gives 0.8, so a box discount of 75 is
                            // refused and the message names the floor price of base × 0.8.
                            float maxDiscount = DecimalUtils.Trim(param, 2) / 10;
                            float curDiscount = DecimalUtils.Trim(this.tbDiscount.Text, 2) / 100;
                            isHasAuth = true;
                            isApplyAuth = true;
                            if (curDiscount < maxDiscount)
                            {
                                Toast.WaringGlobal(string.Format("议价不能小于{0},单品折扣不能小于{1}%", DecimalUtils.Trim(mOrderProPrice * maxDiscount, 2), maxDiscount * 100),2);
                                isHasAuth = false;
                                return;
                            }
                        });
                        dialog2.ShowDialog();
                    }
                    if (!isHasAuth)
                    {
                        return;
                    }
                    // A configured bargaining password is required only when the right was held
                    // directly, not when it was granted through authorization.
                    bool needInputPsw = !ShopConfigUtils.Get().GetBargainingPassword().Equals("");
                    if (!isApplyAuth)
                    {
                        if (needInputPsw)
                        {
                            bool isPswPassed = false;
                            // The card dialog and the password dialog both check the same two
                            // limits after success. The login's minimum discount applies unless it
                            // is 0, and negative discounts are refused.
                            if (ShopConfigUtils.Get().GetIsBargainingPswCard())
                            {
                                BrushCardInputPswDialog dialog = new BrushCardInputPswDialog(this, "单品议价");
                                dialog.SetListing(isRight =>
                                {
                                    if (!isRight) return;
                                    float discount = DecimalUtils.Trim(this.tbDiscount.Text, 2) / 100;
                                    float loginDiscount = AuthManager.Get().getMinDiscount();
                                    if (loginDiscount > discount && loginDiscount!=0)
                                    {
                                        Toast.WaringGlobal(string.Format("议价不能小于{0},单品折扣不能小于{1}%", DecimalUtils.Trim(mOrderProPrice * loginDiscount, 2), loginDiscount * 100),2);
                                    }else if(discount < 0)
                                    {
                                        Toast.WaringGlobal("折扣不能小于0",2);
                                    }
                                    else
                                    {
                                        isPswPassed = true;
                                    }
                                });
                                dialog.ShowDialog();
                            }
                            else
                            {
                                OrderProBargainPswDialog dialog = new OrderProBargainPswDialog(() =>
                                {
                                    float discount = DecimalUtils.Trim(this.tbDiscount.Text, 2) / 100;
                                    float loginDiscount = AuthManager.Get().getMinDiscount();
                                    if (loginDiscount > discount && loginDiscount != 0)
                                    {
                                        Toast.WaringGlobal(string.Format("议价不能小于{0},单品折扣不能小于{1}%", DecimalUtils.Trim(mOrderProPrice * loginDiscount, 2), loginDiscount * 100), 2);
                                    }
                                    else if (discount < 0)
                                    {
                                        Toast.WaringGlobal("折扣不能小于0",2);
                                    }
                                    else
                                    {
                                        isPswPassed = true;
                                    }
                                }, this);
                                dialog.ShowDialog();
                            }
                            if (!isPswPassed)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Without a password, the same minimum-discount and negative checks
                            // run inline.
                            float discount = DecimalUtils.Trim(this.tbDiscount.Text, 2) / 100;
                            float loginDiscount = AuthManager.Get().getMinDiscount();
                            if (loginDiscount > discount && loginDiscount != 0)
                            {
                                Toast.WaringGlobal(string.Format("议价不能小于{0},单品折扣不能小于{1}%", DecimalUtils.Trim(mOrderProPrice * loginDiscount, 2), loginDiscount * 100),2);
                                return;
                            }
                            else if (discount < 0)
                            {
                                Toast.WaringGlobal("折扣不能小于0",2);
                                return;
                            }
                        }
                    }
                }

                //单品议价
                float price = DecimalUtils.Trim(this.tbUnitPrice.Text, 2);
                // Compares the typed price exactly against the base price.
                if (!mOrderProPrice.Equals(price))
                {
                    if (price < 0)
                    {
                        Toast.WaringGlobal("单价不能小于0",2);
                        return;
                    }

                    // For barcoded lines priced below cost price, SellProMode decides whether to
                    // allow silently, warn, or block the sale.
                    string priceWarningType = GlobalSetting.Get().CashierSetting.SellProMode;
                    if (StringExtensions.NotEmpty(mOrderPro.Barcode) 
                        && StringExtensions.NotEmpty(priceWarningType)
                        && mOrderPro?.CostPrice > price)
                    {
                        switch (priceWarningType)
                        {
                            case "允许不提示":
                                break;
                            case "允许但提示":
                                Toast.WaringGlobal("当前商品:" + mOrderPro.Name + " 的售价低于进价",2);
                                break;
                            case "不允许":
                                Toast.WaringGlobal(string.Format("当前商品:{0}售价低于进价(进价:{1}),不允许销售", mOrderPro.Name, mOrderPro?.CostPrice),2);
                                return;
                        }
                    }

                    // Sums the discount amount the line currently gets: either the VIP difference,
                    // or the first positive promotion, trade or rate-based amount in the order
                    // checked. For example, an original price of 10 with a VIP price of 8 gives 2,
                    // so a new price of 1.5 is refused.
                    float tempPromotionPrice = 0;
                    float tempVipPromotionPrice = 0;
                    if (pro.UseVipPrice())
                    {
                        tempVipPromotionPrice = pro.OriginalPrice - pro.GetSingleVipPrice();
                    }
                    else
                    {
                        if (pro.PromotionDiffPrice > 0)
                        {
                            tempPromotionPrice += pro.PromotionDiffPrice;
                        }
                        else if (pro.PromotionStagedDiffPrice > 0)
                        {
                            tempPromotionPrice += pro.PromotionStagedDiffPrice;
                        }
                        else if (pro.PromotionComboDiffPrice > 0)
                        {
                            tempPromotionPrice += pro.PromotionComboDiffPrice;
                        }
                        else if (pro.PromotionSpecialComboDiffPrice > 0)
                        {
                            tempPromotionPrice += pro.PromotionSpecialComboDiffPrice;
                        }
                        else if (pro.use_trade)
                        {
                            tempPromotionPrice += pro.trade_price;
                        }
                        else if (pro.DiscountRate != 1)
                        {
                            tempPromotionPrice += pro.Price * (1 - pro.DiscountRate);
                        }
                    }
                    if (price < tempPromotionPrice + tempVipPromotionPrice)
                    {
                        this.ToastWaring("商品议价金额不能小于商品优惠金额",2);
                        return;
                    }
                    // A manual price replaces every promotion, trade and VIP price on the line,
                    // and marks it as hand-changed.
                    pro.PromotionId              = "";
                    pro.PromotionPlanNo          = "";
                    pro.DiscountRate             = 1;
                    pro.PromotionDiffPrice       = 0;
                    pro.PromotionStagedDiffPrice = 0;
                    pro.PromotionComboDiffPrice  = 0;
                    pro.PromotionSpecialComboDiffPrice = 0;
                    pro.trade_price = 0;
                    pro.use_trade = false;
                    pro.CancelVipPrice();
                    pro.IsHandChangePrice = true;
                    Reporter.Get().TypeProEdit("编辑商品单价，商品"+pro.Name+"，条码："+pro.Barcode+"，原商品金额"+DecimalUtils.Format(mOrderProPrice)+ "，改价后金额" + DecimalUtils.Format(price));
                    pro.Price                    = price;
                   
                }

                //时价商品改单价
                if (this.tbUpdataPrice.IsChecked.GetValueOrDefault() && Math.Abs(DecimalUtils.Trim(this.tbUnitPrice.Text, 2) - mOrderProPrice) > 0.01)
                {
                    if (!AuthManager.Get().able("修改商品数据"))
                    {
                        bool comeOn = false;
                        ApplyForRightDialog dialog2 = new ApplyForRightDialog(this, "修改商品数据");
                        dialog2.SetListener(param =>
                        {
                            comeOn = true;
                        });
                        dialog2.ShowDialog();
                        // If the right is refused, the line is still returned with its new price
                        // and the dialog closes. The refund sign step below is skipped.
                        if (!comeOn)
                        {
                            this.mProduct?.Invoke(pro);
                            this.Close();
                            return;
                        }
                    }

                    // Sends the product id and new price as a JSON string under "goods".
                    var goods = new RestSharp.JsonObject
                    {
                        ["proid"] = pro.ProId,
                        ["price"] = pro.Price
                    };

                    var require = new ParamsMap()
                        .Put("goods", JsonUtils.ToJson(goods));

                    HttpRequester.Post<BaseResult>(ApiClient.EDIT_PRODUC, require,data=> {
                        if (!data.IsSucceed())
                        {
                            Toast.Waring("时价商品修改单价后台数据保存失败："+data.getErrMsg(),2);
                        }
                        else
                        {
                            // After the server accepts the price, the local product is updated and
                            // put back into the pool. For loose codes, num is set to "1".
                            bool isLooseCode = ProPool.Get().IsLooseCode(pro.Barcode);
                            ProPool.Get().FindProByCode(pro.Barcode, listener =>
                            {
                                if (listener.IsSucceed)
                                {
                                    Product product = listener.Data.ProList[0];
                                    product.price = DecimalExtensions.Format(pro.Price);
                                    if (isLooseCode) product.num = "1";
                                    ProPool.Get().Put(product);
                                }
                                else
                                {
                                    Toast.Waring("时价商品修改单价本地数据保存失败："+data.getErrMsg(), 2);
                                }
                            });
                        }
                    }, null);
                }
                

                // Refund lines are stored with a negative quantity, so a typed 2 becomes −2.
                if (pro.IsRefundPro && quantity > 0)
                {
                    pro.Num = -quantity;
                }

                this.mProduct?.Invoke(pro);

                this.Close();
            }
        }

        /// <summary>
        /// Trims to two decimals and scales by 1000, so "3" gives 3000 (true) and "2.5" gives 2500,
        /// leaving 500 (false).
        /// </summary>
        public bool IsInteger(string input)
        {
            decimal tempNum = new Decimal(DecimalUtils.Trim(input, 2)) * new Decimal(1000);
            return (tempNum % new Decimal(1000)) == Decimal.Zero && (tempNum == (int)tempNum);
        }

        #endregion end

        #region view action
        /// <summary>
        /// Writes the staff to the line immediately, before confirm, and closes the popup.
        /// </summary>
        private void SelectSaleStaff(Staff staff)
        {
            if (staff == null)
            {
                this.ToastWaring("请选择导购员",2);
                return;
            }
            this.mOrderPro.SaleStaff = staff;
            this.Pop.IsOpen = false;
            this.RefreshUI();
            return;
        }

        /// <summary>
        /// Acts as a toggle. An assigned staff is cleared, otherwise the popup opens after the
        /// 选择销售员 right is held or granted.
        /// </summary>
        private void OnClickSaleStaff()
        {
            if (this.mOrderPro.SaleStaff != null)
            {
                this.mOrderPro.SaleStaff = null;
                this.lvSaleStaff.SelectedItem = null;
                this.RefreshUI();
                return;
            }
            else
            {
                if (AuthManager.Get().unable("选择销售员"))
                {
                    bool comeOn = false;
                    ApplyForRightDialog dialog2 = new ApplyForRightDialog(this, "选择销售员");
                    dialog2.SetListener(param =>
                    {
                        comeOn = true;
                    });
                    dialog2.ShowDialog();
                    if (!comeOn) return;
                }
                
            }
            
            this.ShowSaleStaffListPop();
        }
        
        private void ShowSaleStaffListPop()
        {
            if (this.Pop.IsOpen)
            {
                this.Pop.IsOpen = false;
            }
            else
            {
                // An empty staff list shows a warning instead of an empty popup. Otherwise the
                // first item gets focus for keyboard selection.
                if (this.mListStaff.Count == 0)
                {
                    this.ToastWaring("尚未设置导购员",2);
                }
                else
                {
                    this.Pop.IsOpen = true;
                    (this.lvSaleStaff.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem)?.Focus();
                }
            }
        }

        /// <summary>
        /// Refreshes the staff label and sets the subtotal to unit price (two decimals) × quantity
        /// (five decimals). For example, 2.5 × 3.2 shows "￥" followed by the formatted 8.
        /// </summary>
        private void RefreshUI()
        {
            this.tvStaffName.Text = this.mOrderPro?.SaleStaff == null ? "选择导购员" : this.mOrderPro.SaleStaff.name;
            string quantity = this.tbQuantity.Text;
            string price = this.tbUnitPrice.Text;
            float q= DecimalUtils.Trim(quantity, 5);
            this.tbTotalPrice.Text = "￥"+DecimalUtils.Format(DecimalUtils.Trim(price,2) * q);
        }
        #endregion

        public void SetListener(Action<OrderPro> listener)
        {
            this.mProduct = listener;
        }

        /// <summary>
        /// Growl notifications are hosted in this dialog's panel while it is active and released
        /// when it deactivates.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }

        /// <summary>
        /// Last scale weight. OnGet stores it converted to the line's unit, and OnKeep stores it as
        /// received.
        /// </summary>
        private float mWeight { get; set; }
        /// <summary>
        /// Set by OnKeep and cleared by OnFloating. Confirm refuses to proceed while it is false
        /// and the weight is positive.
        /// </summary>
        private bool isStable { get; set; }

        /// <summary>
        /// Scale callbacks are marshalled to the UI thread and ignored while another window is
        /// active.
        /// </summary>
        public void OnGet(float weight)
        {
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                mWeight = weight;
                // Converts a positive weight to the line's weight unit at five decimals. Writing
                // the quantity box then refreshes the subtotal through its TextChanged handler.
                if (ProductUtils.isUnitOfWeight(mOrderPro?.UnitName) && mWeight > 0) mWeight = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, mOrderPro?.UnitName), 5);
                tbQuantity.Text = DecimalUtils.Format3(mWeight);
            });
        }

        /// <summary>
        /// Marks the reading stable so confirm can proceed.
        /// </summary>
        public void OnKeep(float weight)
        {
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                isStable = true;
                mWeight = weight;
            });
        }

        /// <summary>
        /// Marks the reading unstable. Confirm is blocked while the weight is positive.
        /// </summary>
        public void OnFloating()
        {
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                isStable = false;
            });
        }
    }
}
