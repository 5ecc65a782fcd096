/*
 * A cash-count dialog for the eight denominations 100, 50, 20, 10, 5, 1, 0.5 and 0.1. Each row has
 * a count box and a money box. Changing a count recomputes that row's money and then the grand
 * totals through CounterTotal. Counts come from a numeric input dialog opened by clicking a row or
 * its box. Hotkeys go through HotKeyManager: Enter and Escape ask to close, F1 prints, F2 clears,
 * and Up and Down walk the count boxes. Print fills mPrintDataMap with totals, the time range, the
 * staff number and the per-row counts, and passes the map to PrintManager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using HandyControl.Controls;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;
using HandyControl.Data;
using Ride.module.hotkey;
using Ride.util;
using Ride.net;
using Ride.view.window;
using Ride.hardware.printer;
using log4net;
using Ride.module.product.model;

namespace Ride.view.dialog
{
    /// <summary>
    /// 计算器
    /// </summary>
    public partial class ShowCalcDialog : BaseDialog
    {
        /// <summary>
        /// 当前TET文本框
        /// </summary>
        private TextBox mCurTextBox = null;
        /// <summary>
        /// begin_time and end_time are never shown in the dialog; they only reach the printout as
        /// the begintime and endtime entries.
        /// </summary>
        private string begin_time;
        private string end_time;
        /// <summary>
        /// Shared by CounterTotal, which writes the totals into it, by Print, which rebuilds it,
        /// and by ClearAllText, which empties it.
        /// </summary>
        private Map<string, string> mPrintDataMap;
        
        public ShowCalcDialog(string begin_time, string end_time, Window owne = null) : base(owne)
        {
            this.begin_time = begin_time;
            this.end_time = end_time;
            InitializeComponent();
        }

        protected override void InitData()
        {
            mPrintDataMap = new Map<string, string>();
            Map<Key, Action> keyActionMap = new Map<Key, Action>();
            // Return and Escape both map to OnEnter, so neither closes the dialog at once; both go
            // through the confirmation in CloseDialog.
            keyActionMap.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.Escape, OnEnter, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.F2, ClearAllText, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.F1, Print, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            // The dialog registers itself as the owner of these bindings; EditTextOnPreviewKeyDown
            // routes key presses from the count boxes back into the same bindings.
            HotKeyManager.Get().Register(this, keyActionMap);
        }

        private void OnEnter()
        {
            CloseDialog();
        }

        /// <summary>
        /// Moves the tracked box one row toward 100. mCurTextBox is changed only here, in Down and
        /// in InitView; clicking a box does not update it.
        /// </summary>
        private void Up()
        {
            // With nothing tracked, this branch only records the top box and does not move the
            // keyboard focus.
            if (mCurTextBox == null)
            {
                mCurTextBox = tb100Count;
            }
            else
            {
                if (mCurTextBox == tb100Count)
                {
                    // The 100 row is the top, so pressing Up there does nothing.
                    return;
                }

                if (mCurTextBox == tb50Count)
                {
                    mCurTextBox = tb100Count;
                    tb100Count.Focus();
                }
                else if (mCurTextBox == tb20Count)
                {
                    mCurTextBox = tb50Count;
                    tb50Count.Focus();
                }
                else if (mCurTextBox == tb10Count)
                {
                    mCurTextBox = tb20Count;
                    tb20Count.Focus();
                }
                else if (mCurTextBox == tb5Count)
                {
                    mCurTextBox = tb10Count;
                    tb10Count.Focus();
                }
                else if (mCurTextBox == tb1Count)
                {
                    mCurTextBox = tb5Count;
                    tb5Count.Focus();
                }
                else if (mCurTextBox == tb05Count)
                {
                    mCurTextBox = tb1Count;
                    tb1Count.Focus();
                }
                else if (mCurTextBox == tb01Count)
                {
                    mCurTextBox = tb05Count;
                    tb05Count.Focus();
                }
            }
        }

        /// <summary>
        /// This is the mirror of Up and moves toward 0.1. The 0.1 box matches no branch, so
        /// pressing Down there leaves both the focus and the tracked box unchanged.
        /// </summary>
        private void Down()
        {
            if (mCurTextBox == null)
            {
                mCurTextBox = tb100Count;
            }
            else
            {
                if (mCurTextBox == tb100Count)
                {
                    mCurTextBox = tb50Count;
                    tb50Count.Focus();
                }
                else if (mCurTextBox == tb50Count)
                {
                    mCurTextBox = tb20Count;
                    tb20Count.Focus();
                }
                else if (mCurTextBox == tb20Count)
                {
                    mCurTextBox = tb10Count;
                    tb10Count.Focus();
                }
                else if (mCurTextBox == tb10Count)
                {
                    mCurTextBox = tb5Count;
                    tb5Count.Focus();
                }
                else if (mCurTextBox == tb5Count)
                {
                    mCurTextBox = tb1Count;
                    tb1Count.Focus();
                }
                else if (mCurTextBox == tb1Count)
                {
                    mCurTextBox = tb05Count;
                    tb05Count.Focus();
                }
                else if (mCurTextBox == tb05Count)
                {
                    mCurTextBox = tb01Count;
                    tb01Count.Focus();
                }
            }
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(ClickClose, (sender, args) =>
            {
                CloseDialog();
                args.Handled = true;
            });
            // Starting on the 100 row gives Up and Down a defined position and lets
            // OnPreviewTextInput accept digits.
            mCurTextBox = tb100Count;
            tb100Count.Focus();
            // Each row registers the same handler on both its container (the g… element) and its
            // count box. Either click opens SetCountValue and writes the result into the box.
            // Writing the box raises TextChanged.
            ViewOnClick.OnClickDown(g100Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb100Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb100Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb100Count.Text = count;
                args.Handled = true;
            });

            btEnter.Click += (sender, args) =>
            {
                CloseDialog();
                args.Handled = true;
            };
            btClose.Click += (sender, args) =>
            {
                CloseDialog();
                args.Handled = true;
            };
            btPrint.Click += (sender, args) =>
            {
                Print();
                args.Handled = true;
            };
            btClear.Click += (sender, args) =>
            {
                ClearAllText();
                args.Handled = true;
            };
            // Handlers like this one keep money = count × denomination for the row and then
            // refresh the totals.
            tb100Count.TextChanged += (sender, args) =>
            {
                var count = DecimalUtils.Trim(tb100Count.Text, 2);
                // Only the 100 row rejects a fractional count. For a value such as 2.5, the
                // remainder 0.5 is above zero, so a warning is shown and the box is cleared.
                if (count % 1 > 0)
                {
                    ToastWaring("输入只能为整数", 2);
                    tb100Count.Clear();
                    return;
                }
                // For example, a count of 3 gives 3 × 100 = 300, which DecimalUtils.Format then
                // renders as text.
                tb100Money.Text = DecimalUtils.Format(count * 100f);
                CounterTotal();
                args.Handled = true;
            };
            tb100Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
            ViewOnClick.OnClickDown(g50Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb50Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb50Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb50Count.Text = count;
                args.Handled = true;
            });
            tb50Count.TextChanged += (sender, args) =>
            {
                tb50Money.Text = DecimalUtils.Format(DecimalUtils.Trim(tb50Count.Text, 2) * 50f);
                CounterTotal();
                args.Handled = true;
            };
            tb50Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
            ViewOnClick.OnClickDown(g20Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb20Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb20Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb20Count.Text = count;
                args.Handled = true;
            });
            tb20Count.TextChanged += (sender, args) =>
            {
                tb20Money.Text = DecimalUtils.Format(DecimalUtils.Trim(tb20Count.Text, 2) * 20f);
                CounterTotal();
                args.Handled = true;
            };
            tb20Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
            ViewOnClick.OnClickDown(g10Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb10Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb10Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb10Count.Text = count;
                args.Handled = true;
            });
            tb10Count.TextChanged += (sender, args) =>
            {
                tb10Money.Text = DecimalUtils.Format(DecimalUtils.Trim(tb10Count.Text, 2) * 10f);
                CounterTotal();

                args.Handled = true;
            };
            tb10Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
            ViewOnClick.OnClickDown(g5Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb5Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb5Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb5Count.Text = count;
                args.Handled = true;
            });
            tb5Count.TextChanged += (sender, args) =>
            {
                tb5Money.Text = DecimalUtils.Format(DecimalUtils.Trim(tb5Count.Text, 2) * 5f);
                CounterTotal();
                args.Handled = true;
            };
            tb5Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
            ViewOnClick.OnClickDown(g1Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb1Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb1Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb1Count.Text = count;
                args.Handled = true;
            });
            tb1Count.TextChanged += (sender, args) =>
            {
                // The denomination is 1, so the count is used as the money value with no
                // multiplier.
                tb1Money.Text = DecimalUtils.Format(DecimalUtils.Trim(tb1Count.Text, 2));
                CounterTotal();
                args.Handled = true;
            };
            tb1Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
            ViewOnClick.OnClickDown(g05Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb05Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb05Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb05Count.Text = count;
                args.Handled = true;
            });

            tb05Count.TextChanged += (sender, args) =>
            {
                // For example, 7 coins of 0.5 give 3.5.
                tb05Money.Text = DecimalUtils.Format(DecimalUtils.Trim(tb05Count.Text, 2) * 0.5f);
                CounterTotal();
                args.Handled = true;
            };
            tb05Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
            ViewOnClick.OnClickDown(g01Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb01Count.Text = count;
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tb01Count, (sender, args) =>
            {
                var count = SetCountValue();
                tb01Count.Text = count;
                args.Handled = true;
            });
            tb01Count.TextChanged += (sender, args) =>
            {
                tb01Money.Text = DecimalUtils.Format(DecimalUtils.Trim(tb01Count.Text, 2) * 0.1f);
                CounterTotal();
                args.Handled = true;
            };
            tb01Count.PreviewKeyDown += EditTextOnPreviewKeyDown;
        }
        /// <summary>
        /// Shows a modal input dialog that does not allow a decimal point. The dialog's action
        /// stores the entered number in a captured local variable. That variable is read only after
        /// ShowDialog returns.
        /// </summary>
        private string SetCountValue()
        {
            string count = "";
            var dialog = new InputDialog.SetMenuItemSortDialog("", null)
            {
                tvTitle = {Text = "输入金额数量"},
                tvHint = {Text = "请输入数量"},
                mAllowInputDot = false,
            };
            dialog.SetLimit(10000);
            dialog.SetAction(i =>
            {
                int col = (int)i;
                col = int.Parse(col.ToString());
                count = col.ToString();
            });
            // If the action has not run when ShowDialog returns, count is still empty. The caller
            // then writes an empty string into the count box.
            dialog.ShowDialog();

            return count;
        }
        /// <summary>
        /// Filters typed text for the whole dialog before the text reaches a box.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var input = e.Text;
            // Text made only of digits is allowed. Anything else, such as "." or "-", is marked
            // handled. So is all input while no box is tracked.
            if (!System.Text.RegularExpressions.Regex.IsMatch(input, "^\\d+$") || mCurTextBox == null) e.Handled = true;
            base.OnTextInput(e);
        }

        /// <summary>
        /// Key presses in a count box are passed to HotKeyManager.Handle for this dialog, which
        /// checks them against the bindings registered in InitData.
        /// </summary>
        private void EditTextOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e, false);
        }

        /// <summary>
        /// Every close path except the Growl-free base Close goes through this confirmation. The
        /// window closes only from the alert's callback.
        /// </summary>
        private void CloseDialog()
        {
            this.AlertDialog("确定关闭该页面吗?(请确认是否已经打印过填写数据)", () =>
            {
                Close();
            });
        }

        /// <summary>
        /// Adds up all eight money boxes for the total amount and all eight count boxes for the
        /// total count. It reads the formatted text back instead of keeping running numbers. For
        /// example, 2 hundreds and 3 fifties give a total of 200 + 150 = 350 and a count of 5.
        /// </summary>
        private void CounterTotal()
        {
            var total = DecimalUtils.Format(DecimalUtils.Trim(tb100Money.Text, 2) + DecimalUtils.Trim(tb50Money.Text, 2) +
                                        DecimalUtils.Trim(tb20Money.Text, 2) + DecimalUtils.Trim(tb10Money.Text, 2) +
                                        DecimalUtils.Trim(tb5Money.Text, 2) + DecimalUtils.Trim(tb1Money.Text, 2) +
                                        DecimalUtils.Trim(tb05Money.Text, 2) + DecimalUtils.Trim(tb01Money.Text, 2));
            var count = DecimalUtils.Format(DecimalUtils.Trim(tb100Count.Text, 2) + DecimalUtils.Trim(tb50Count.Text, 2) +
                                                DecimalUtils.Trim(tb20Count.Text, 2) + DecimalUtils.Trim(tb10Count.Text, 2) +
                                                DecimalUtils.Trim(tb5Count.Text, 2) + DecimalUtils.Trim(tb1Count.Text, 2) +
                                                DecimalUtils.Trim(tb05Count.Text, 2) + DecimalUtils.Trim(tb01Count.Text, 2));

            // If the summed count does not parse, both totals keep their previous text and the map
            // is not updated.
            if(!double.TryParse(count, out var num)) return;
            // The count is truncated to a whole number for display and printing.
            tbTotailCount.Text = ((int)num).ToString();
            tbTotailMomery.Text = total;
            mPrintDataMap.Put("totalcount", tbTotailCount.Text);
            mPrintDataMap.Put("totalprice", tbTotailMomery.Text);
        }

        /// <summary>
        /// While this dialog is active, HandyControl Growl notifications are attached to its
        /// GrowlPanel. Deactivation detaches them again.
        /// </summary>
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

        /// <summary>
        /// Clearing each count box raises its TextChanged handler, which recomputes that row and
        /// the totals. The money boxes are then set to 0.00 explicitly.
        /// </summary>
        private void ClearAllText()
        {
            tb100Count.Clear();
            tb50Count.Clear();
            tb20Count.Clear();
            tb10Count.Clear();
            tb5Count.Clear();
            tb1Count.Clear();
            tb05Count.Clear();
            tb01Count.Clear();
            
            tb100Money.Text = "0.00";
            tb50Money.Text = "0.00";
            tb20Money.Text = "0.00";
            tb10Money.Text = "0.00";
            tb5Money.Text = "0.00";
            tb1Money.Text = "0.00";
            tb05Money.Text = "0.00";
            tb01Money.Text = "0.00";
            // This runs after the clears, so the total entries that those TextChanged handlers
            // just wrote are dropped as well.
            mPrintDataMap.Clear();
            // Focus returns to the top row, but mCurTextBox keeps whatever row it was tracking.
            tb100Count.Focus();
        }

        /// <summary>
        /// Rows whose text does not parse are left out of the map. Values from an earlier print
        /// are dropped before the map is filled again.
        /// </summary>
        private void Print()
        {
            // Clearing must come before CounterTotal, because CounterTotal puts totalcount and
            // totalprice back into the map.
            mPrintDataMap.Clear();
            CounterTotal();
            mPrintDataMap.Put("begintime", begin_time);
            mPrintDataMap.Put("endtime", end_time);
            // The staff number is read from LoginWindow.staffid at print time.
            mPrintDataMap.Put("staffno", LoginWindow.staffid);
            if (double.TryParse(tb100Count.Text, out var hundred))
            {
                // Each count is truncated to an int before it is stored. The half and tenth rows
                // use the keys "05" and "01".
                mPrintDataMap.Put("100", ((int)hundred).ToString());
            }
            if(double.TryParse(tb50Count.Text, out var fifty))
            {
                mPrintDataMap.Put("50", ((int)fifty).ToString());
            }
            if (double.TryParse(tb20Count.Text, out var twen))
            {
                mPrintDataMap.Put("20", ((int)twen).ToString());
            }
            if (double.TryParse(tb10Count.Text, out var ten))
            {
                mPrintDataMap.Put("10", ((int)ten).ToString());
            }
            if (double.TryParse(tb5Count.Text, out var five))
            {
                mPrintDataMap.Put("5", ((int)five).ToString());
            }
            if (double.TryParse(tb1Count.Text, out var one))
            {
                mPrintDataMap.Put("1", ((int)one).ToString());
            }
            if (double.TryParse(tb05Count.Text, out var zeroPointFive))
            {
                mPrintDataMap.Put("05", ((int)zeroPointFive).ToString());
            }
            if (double.TryParse(tb01Count.Text, out var zeroPointOne))
            {
                mPrintDataMap.Put("01", ((int)zeroPointOne).ToString());
            }
            PrintManager.Get().PrintOrderPayMoneyTicket(mPrintDataMap);
        }
    }
}
