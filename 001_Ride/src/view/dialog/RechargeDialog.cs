/*
 * Implements the shared input handling of a recharge dialog and leaves querying, recharging,
 * printing, card binding and the membership upgrade to subclasses through abstract methods.
 * InitData builds the pay item list, registers the dialog as a card reader watcher and maps
 * hotkeys. InitView then wires mouse and list handlers and reads mListTextBox and mListPayItem,
 * which InitData creates. Typed text and on-screen keypad presses both pass through Append into
 * the current text box, while arrow keys move between three text boxes and the recharge rule list.
 * A bind mode, entered by StartBind and left by CancelBind, sends typed characters and card reads
 * to OnReadForBind instead of the card number box.
 */
namespace Ride.view.dialog
{
    using Ride.module.hotkey;
    using Ride.module.order.model;
    using Ride.util;
    using Ride.view.control.keyboard;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using Ride.hardware.reader;
    using Ride.net.result;
    using Keyboard = System.Windows.Input.Keyboard;

    public abstract partial class RechargeDialog : BaseDialog, KeyboardEventListener, ReaderWatcher
    {

        //正在支付
        protected bool mIsPaying;
        //输入框组
        protected List<TextBox> mListTextBox;
        //当前选中输入框
        protected TextBox mCurTextBox;
        /// <summary>
        /// Border brush for text boxes that are not current; BrushSelect highlights the current
        /// one.
        /// </summary>
        protected SolidColorBrush BrushUnselect = new SolidColorBrush()
        {
            Color = Colors.LightGray
        };

        protected SolidColorBrush BrushSelect = new SolidColorBrush()
        {
            Color = Color.FromRgb(80, 187, 123)
        };

        /// <summary>
        /// Id of the recharge rule picked in the list; Append sets it to null as soon as an amount
        /// box is edited by hand.
        /// </summary>
        public string recharge_id;

        /// <summary>
        /// When positive, Append caps any value it builds at this amount; zero or a negative value
        /// means no cap.
        /// </summary>
        protected float mLimitValue;
        protected List<PayItemModel> mListPayItem;
        protected PayItemModel mCurPayItem;
        /// <summary>
        /// While true, the next character Append accepts replaces the box text instead of extending
        /// it; it is set on box selection and after capping.
        /// </summary>
        protected bool mRestInput = true;

        /// <summary>
        /// 确定回调
        /// </summary>
        public Action OkAction { get; set; }

        protected abstract void OnClickQuery();

        protected abstract void ShowUpgradePlusDialog();

        protected abstract void OnClickRecharge();

        protected abstract void OnClickPrint(bool isReprint = false);

        /// <summary>
        /// While binding, typed characters collect in CardId and Enter submits them.
        /// </summary>
        private bool mIsBinding;
        private string CardId = "";
        protected abstract void OnReadForBind(string id);

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="owner"></param>
        protected RechargeDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Switches to full screen only when the primary screen measures 800 by 600, within one
            // unit on each side.
            var w = SystemParameters.PrimaryScreenWidth;
            var h = SystemParameters.PrimaryScreenHeight;
            if (Math.Abs(w - 800) < 1 && Math.Abs(h - 600) < 1)
                FullScreen(true);
            // Copies the provider list so trimming does not change it, then keeps at most three
            // entries and appends the custom pay item. For example, five provider items become
            // three plus custom, so four in all.
            mListPayItem = new List<PayItemModel>(BsDataProvider.GetPayItemList());
            if (mListPayItem.Count > 3)
            {
                mListPayItem.RemoveRange(3, mListPayItem.Count - 3);
            }
            mListPayItem.Add(new PayItemModel("自定义支付", PayShotCut.Get().CustomPay1));

            // OnClosed unregisters this watcher, so reader callbacks stop once the dialog closes.
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning();
            Map<Key, Action> actionMap = new Map<Key, Action>();
            foreach (PayItemModel item in mListPayItem)
            {
                // Each lambda captures its own loop item, so every pay item's hotkey selects that
                // item.
                actionMap.Put(item.HotKey, () => SelectPayItem(item));
            }
            mListTextBox = new List<TextBox>
            {
                etNo,
                etChargeValue,
                etPayValue
            };
            // Tab is mapped to Down, so it cycles forward through the boxes or rules. F3 and F4
            // both run the query.
            actionMap.Put(Key.F11, OnClickFunctionButton);
            actionMap.Put(Key.Back, BackSpace);
            actionMap.Put(Key.Escape, Close);
            actionMap.Put(Key.Up, Up);
            actionMap.Put(Key.Down, Down);
            actionMap.Put(Key.Left, Left);
            actionMap.Put(Key.Right, Right);
            actionMap.Put(Key.Tab, Down);
            actionMap.Put(Key.F3, OnClickQuery);
            actionMap.Put(Key.F4, OnClickQuery);
            actionMap.Put(Key.B, StartBind);
            actionMap.Put(MainShotCut.Get().AddVip, ShowUpgradePlusDialog);
            actionMap.Put(MainShotCut.Get().PrintLastOrder, () => OnClickPrint(true));
            HotKeyManager.Get().Register(this, actionMap);
            // Index 0 always exists because the custom pay item is always added, so the first pay
            // item starts selected.
            SelectPayItem(mListPayItem[0]);
        }

        protected override bool OnEnterKeyDown()
        {
            // Enter during binding submits the collected CardId and then empties it; otherwise
            // Enter runs the query.
            if (mIsBinding)
            {
                CancelBind();
                OnReadForBind(CardId);
                CardId = "";
                return true;
            }
            else
            {
                OnClickQuery();
                return true;
            }
        }

        /// <summary>
        /// Resets every border, highlights the chosen box and arms mRestInput, so the first digit
        /// typed replaces the existing text.
        /// </summary>
        protected void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            foreach (TextBox box in mListTextBox)
            {
                box.BorderBrush = BrushUnselect;
            }
            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }

        private void Up()
        {
            // With a current text box, Up cycles backward and wraps, so from etNo at index 0 it
            // goes to etPayValue at index 2. Otherwise it moves the rule list selection up by one
            // and stops at the first row, or at -1 when nothing is selected.
            if (mCurTextBox != null)
            {
                var size = mListTextBox.Count;
                if (size == 0) { return; }
                var index = mListTextBox.IndexOf(mCurTextBox);
                index--;
                if (index < 0)
                {
                    index = size - 1;
                }
                SelectInputBox(mListTextBox[index]);
            }
            else
            {
                var index = lvRechargeRules.SelectedIndex;
                if (index <= 0) return;
                index--;
                lvRechargeRules.SelectedIndex = index;
                lvRechargeRules.Focus();
                SetSelected();
                OnAutoScrollToCurrentItem(lvRechargeRules, index);
            }
        }


        protected void Down()
        {
            // Down cycles forward and wraps, so etPayValue goes back to etNo.
            if (mCurTextBox != null)
            {
                var size = mListTextBox.Count;
                if (size == 0) { return; }
                var index = mListTextBox.IndexOf(mCurTextBox);
                index++;
                if (index > size - 1)
                {
                    index = 0;
                }
                SelectInputBox(mListTextBox[index]);
            }
            else
            {
                // In list mode, a selection of -1 moves to row 0 and the last row stays put. An
                // empty list has max -1, which equals the index, so nothing happens.
                var index = lvRechargeRules.SelectedIndex;
                var max = lvRechargeRules.Items.Count - 1;
                if (index == max) return;
                if (index < max)
                    index++;
                lvRechargeRules.SelectedIndex = index;
                lvRechargeRules.Focus();
                SetSelected();
                OnAutoScrollToCurrentItem(lvRechargeRules, index);
            }
        }

        /// <summary>
        /// Copies the selected rule's original price into the charge box and its price into the pay
        /// box, and records its id. A null or non-RechargeItem selection leaves everything
        /// unchanged.
        /// </summary>
        public void SetSelected()
        {
            var item = lvRechargeRules.SelectedItem;
            if (!(item is RechargeItem model)) return;
            etChargeValue.Text = model.original_price;
            etPayValue.Text = model.price;
            recharge_id = model.id;
        }

        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Scrolls only when the list exists and the index lies within its items.
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0) listBox.ScrollIntoView(listBox.Items[index]);
        }

        protected void Left()
        {
            // Left acts only when the recharge area is visible and the rule list itself has focus.
            // It then returns to the pay value box.
            if (gRechargeArea.Visibility != Visibility.Visible)
                return;
            if (lvRechargeRules.IsFocused)
            {
                etPayValue.Focus();
                SelectInputBox(etPayValue);
            }
        }

        protected void Right()
        {
            if (gRechargeArea.Visibility != Visibility.Visible)
                return;
            // Clearing mCurTextBox switches Up and Down into list mode, and the first rule is
            // selected and applied at once.
            mCurTextBox = null;
            lvRechargeRules.SelectedIndex = 0;
            lvRechargeRules.Focus();
            SetSelected();
        }

        protected void SelectPayItem(PayItemModel payItem)
        {
            // Keeps exactly one pay item selected; Refresh redraws the list so the new Selected
            // flags show.
            mListPayItem.ForEach(p => p.Selected = false);
            payItem.Selected = true;
            mCurPayItem = payItem;
            ListPayItem.Items.Refresh();
        }

        public override void InitView()
        {
            ListPayItem.ItemsSource = mListPayItem;
            ListPayItem.Items.Refresh();

            ListPayItem.PreviewMouseLeftButtonDown += delegate (object o, MouseButtonEventArgs e)
            {
                // Finds the list item under the click; clicks outside any item return without
                // marking the event handled. Marking it handled afterwards stops the list's own
                // selection logic.
                if (!(ItemsControl.ContainerFromElement(ListPayItem, e.OriginalSource as DependencyObject) is ListBoxItem item)) return;
                if (item.DataContext is PayItemModel paymodel) SelectPayItem(paymodel);
                e.Handled = true;
            };

            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");
            // Clicking any of the three boxes makes it the current input target.
            var textOnClick = new MouseButtonEventHandler(delegate (object sender, MouseButtonEventArgs args)
            {
                SelectInputBox(sender as TextBox);
                args.Handled = true;
            });
            foreach (TextBox textBox in mListTextBox)
            {
                textBox.MouseLeftButtonDown += textOnClick;
            }
            // Handles arrow keys on the rule list by key state and marks them handled, so the
            // list's built-in navigation does not also move the selection.
            lvRechargeRules.PreviewKeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    Up();
                    e.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    Down();
                    e.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Left))
                {
                    Left();
                    e.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Right))
                {
                    Right();
                    e.Handled = true;
                }
            };
            // The card number box is the initial input target.
            SelectInputBox(etNo);
            tbOpenOrRenewPlus.Text = "开通/续费" + "Plus会员" + "(" + MainShotCut.Get().AddVip + ")";
            tvPrint.Text = "重打" + "(" + GetKeyString(MainShotCut.Get().PrintLastOrder) + ")";
            tvClose.MouseLeftButtonUp += delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
            };
            ViewOnClick.OnClickDown(Query, delegate (object sender, MouseButtonEventArgs e)
            {
                OnClickQuery();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(gRecharge, delegate (object sender, MouseButtonEventArgs e)
            {
                OnClickRecharge();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(gPrint, delegate (object sender, MouseButtonEventArgs e)
            {
                OnClickPrint();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(gBind, delegate (object sender, MouseButtonEventArgs e)
            {
                StartBind();
                e.Handled = true;
            });
            tvCharge.Click += delegate (object sender, RoutedEventArgs args)
            {
                OnClickRecharge();
                args.Handled = true;
            };
            ViewOnClick.OnClickDown(gOpenOrRenewPlus, delegate (object sender, MouseButtonEventArgs args)
            {
                ShowUpgradePlusDialog();
                args.Handled = true;
            });
        }

        public void DelayStartBind()
        {
            // Starts binding after a delay of 400 passed to PostDelay, and skips it if the dialog
            // closed in the meantime.
            PostDelay(() =>
            {
                if (!isClosed)
                {
                    StartBind();
                }
            }, 400, true);
        }

        private void StartBind()
        {
            // Further calls are ignored while a bind is already waiting.
            if (mIsBinding) return;
            load.Visibility = Visibility;
            load.NeedHidden = false;
            mIsBinding = true;
            tvBind.Text = "请刷卡进行绑定"; ;
            // Timeout for a bind: after a delay of 10000 it cancels and warns, but only if binding
            // is still active and the dialog is open.
            PostDelay(delegate
            {
                if (!mIsBinding || isClosed) return;
                CancelBind();
                ToastWaring("等待刷卡超时");
            }, 10000);
        }

        /// <summary>
        /// Restores the bind button text and hides the loader. OnReadSuc and OnEnterKeyDown call it
        /// before handing the card id on.
        /// </summary>
        public void CancelBind()
        {
            mIsBinding = false;
            tvBind.Text = "绑卡(B)";
            load.NeedHidden = true;
            load.Visibility = Visibility.Collapsed;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // While a payment is running, the close is cancelled and a confirmation is shown after
            // a short delay. Confirming clears mIsPaying, so the second Close gets through.
            if (!mIsPaying) return;
            e.Cancel = true;
            PostDelay(delegate
            {
                AlertDialog("顾客可能正在支付，是否关闭窗口？", delegate
                {
                    mIsPaying = false;
                    Close();
                }, null, "确定", "取消");
            }, 100);
        }

        protected override void OnClosed(EventArgs e)
        {
            ICReaderManager.Get().UnRegisterWatcher(this);
            base.OnClosed(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // During binding, all text input goes to CardId and none reaches the boxes.
            if (mIsBinding)
            {
                CardId += e.Text;
            }
            else
                Append(e.Text);
        }

        private void Append(string input)
        {
            // Accepts only single characters, so multi-character compositions are dropped.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            TextBox et = mCurTextBox;
            if (et == null)
            {
                return;
            }
            String oldText = et.Text;
            var length = oldText.Length;
            // Length limits are 20 characters for the card number and 8 for amounts. A full box
            // ignores further input.
            var maxLength = 8;
            if (et == etNo)
            {
                maxLength = 20;
            }
            if (length >= maxLength) { return; }
            var isDot = input.Equals(".");
            // A decimal point is accepted only in the two amount boxes.
            var isEtValue = (et == etChargeValue || et == etPayValue);
            if (isDot && !isEtValue)
                return;
            if (mRestInput)
            {
                // In replace mode, a typed 7 turns "150" into "7", and a dot becomes "0.".
                et.Text = isDot ? "0." : input;
                mRestInput = false;
            }
            else
            {
                var haveDot = oldText.Contains(".");
                if (haveDot)
                {
                    // Allows at most two decimals. With "12.3" the length is 4 and the dot is at
                    // index 2; 4 - 2 = 2, so a digit is accepted and gives "12.34". A further
                    // digit gives 5 - 2 = 3 and is rejected.
                    if (isDot) return;
                    int index = oldText.IndexOf(".");
                    if (length - index > 2)
                        return;
                }
                else
                {
                    // A dot typed into an empty box becomes "0.".
                    if (isDot && length == 0)
                    {
                        et.Text = "0.";
                        return;
                    }
                }

                var newText = oldText + input;

                // For amount boxes, a value above 20000 after trimming to two decimals is rejected
                // with a warning toast, and the text stays unchanged.
                if (et != etNo && DecimalUtils.Trim(newText, 2) > 20000)
                {
                    ToastWaring("输入金额大于100000");
                    return;
                }
                // A hand-typed amount no longer matches a rule, so the rule id is cleared.
                if (et != etNo) recharge_id = null;
                // With a limit of 500, "60" plus "0" gives 600, so the text becomes the formatted
                // limit and the next character starts fresh.
                if (mLimitValue > 0 && DecimalUtils.Trim(newText, 2) > mLimitValue)
                {
                    newText = DecimalUtils.Format(mLimitValue);
                    mRestInput = true;
                }

                et.Text = newText;
            }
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
        /// Removes the last character of the current box. Nothing happens with no current box or
        /// empty text, and mRestInput is left unchanged.
        /// </summary>
        private void BackSpace()
        {
            if (mCurTextBox == null)
            {
                return;
            }
            String text = mCurTextBox.Text;
            int len = text.Length;
            if (len > 0) mCurTextBox.Text = text.Substring(0, len - 1);
        }

        public void OnClickFunctionButton()
        {
            // Clears the current box for the F11 hotkey and the keypad function button.
            mCurTextBox?.Clear();
        }

        public virtual void OnClickConfirm()
        {
            // The keypad confirm button runs the query; subclasses may override this.
            OnClickQuery();
        }

        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl notifications go to this dialog's panel only while it is active; deactivation
            // releases the panel again.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }

        public void OnReadSuc(string data)
        {
            // Empty reads and reads after closing are ignored; the rest are handled on the UI
            // thread through RunOnUiThread.
            if (isClosed || string.IsNullOrEmpty(data)) return;
            RunOnUiThread(delegate
            {
                // During binding, the card id goes to OnReadForBind; otherwise it fills the card
                // number box and triggers a query.
                if (mIsBinding)
                {
                    CancelBind();
                    OnReadForBind(data);
                }
                else
                {
                    etNo.Text = data;
                    OnClickQuery();
                }
            });
        }

        public void OnReadFail(string errMsg)
        {
            // Shows the reader's error message as a warning unless the dialog has closed.
            if (!isClosed) RunOnUiThread(delegate { ToastWaring(errMsg); });
        }

    }
}
