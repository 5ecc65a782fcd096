/*
 * Lets an operator look up a member by card number (typed, entered on the on-screen keypad, or
 * read by the IC card reader), pick one of the member's count cards, and deduct a number of uses
 * from it. A query fetches the member through the task queue and then loads the member's count
 * cards over HTTP, selecting the first one. A write-off posts the card number, card id and count,
 * prints a ticket, and closes the dialog after a countdown. Typed and keypad input goes to
 * mCurTextBox, the box highlighted by SelectInputBox; while it is null, Up and Down move through
 * the card list instead. The reader watcher is registered in InitData and removed in OnClosed.
 */
using Ride.hardware.printer;
using Ride.hardware.reader;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using static Ride.module.runnable.task.PrintTicketByFormatTextTask;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.dialog
{
    public partial class WriteOffSecondaryCardDialog : BaseDialog, KeyboardEventListener, ReaderWatcher
    {
        /// <summary>
        /// Set once a write-off succeeds; from then on OnClickQuery does nothing while the dialog
        /// counts down to close.
        /// </summary>
        private bool mIsClosing = false;
        /// <summary>
        /// Blocks a second write-off request while one is in flight; it is reset on failure or
        /// error and stays set after success.
        /// </summary>
        private bool WriteOffing = false;
        /// <summary>
        /// Input boxes in navigation order; Up and Down wrap around this list.
        /// </summary>
        protected List<TextBox> mListTextBox;
        /// <summary>
        /// Box that receives typed and keypad input; null means arrow keys drive the card list
        /// (Right sets it to null).
        /// </summary>
        protected TextBox mCurTextBox;
        protected SolidColorBrush BrushUnselect = new SolidColorBrush { Color = Colors.LightGray};
        protected SolidColorBrush BrushSelect = new SolidColorBrush { Color = System.Windows.Media.Color.FromRgb(80, 187, 123) };
        
        /// <summary>
        /// When true, the next character replaces the box's content instead of being appended;
        /// SelectInputBox sets it, so a newly selected box is overwritten by the first keystroke.
        /// </summary>
        bool mRestInput = false;
        Member mMember;
        /// <summary>
        /// Card that the write-off applies to, set only by SetSelected.
        /// </summary>
        SecondaryCard mSecondaryCard;
        List<SecondaryCard> MSecondaryCardList;

        public WriteOffSecondaryCardDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            var mWidth = SystemParameters.PrimaryScreenWidth;
            var s1 = SystemParameters.PrimaryScreenHeight;
            
            // Switches to full screen only when the primary screen is 800x600, within one pixel on
            // each side.
            if (Math.Abs(mWidth - 800.0) < 1 && Math.Abs(s1 - 600.0) < 1)
            {
                FullScreen(true);
            }
            MSecondaryCardList = new List<SecondaryCard>();
            Map<Key, Action> map = new Map<Key, Action>();
            mListTextBox = new List<TextBox>
            {
                etNo,
                etRecuceCount,
            };
            map.Put(Key.F11, OnClickFunctionButton, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            // Enter and F4 both go to OnClickQuery, which turns into a write-off confirmation when
            // the count box is active.
            map.Put(Key.Enter, OnClickQuery, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F3, OnClickWriteOff, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F4, OnClickQuery, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);

            // Registering before opening the reader lets reads reach OnReadSuc and OnReadFail;
            // OnClosed unregisters it.
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning();
        }

        public override void InitView()
        {
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");
            
            // One handler is shared by both boxes; sender is the box that was clicked, and it
            // becomes the input target.
            MouseButtonEventHandler MouseEvent = (sender, args) =>
            {
                SelectInputBox((TextBox)sender);
                args.Handled = true;
            };

            foreach (TextBox etBox in mListTextBox)
            {
                etBox.MouseLeftButtonDown += MouseEvent;
            }

            ViewOnClick.OnClickDown(tvClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(Query, (sender, args) =>
            {
                OnClickQuery();
                args.Handled = true;
            });
            rbWriteOff.Click += (sender, args) =>
            {
                OnClickWriteOff();
                args.Handled = true;
            };

            // Clicking a card row makes it the write-off target, shows its remaining count, and
            // moves input to the count box so the number of uses can be typed next.
            lvSecondaryCard.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                ListBoxItem item = ItemsControl.ContainerFromElement(lvSecondaryCard, args.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;

                item.IsSelected = true;

                var dt = item.DataContext as SecondaryCard;
                if (dt != null)
                {
                    SetSelected();
                    SelectInputBox(etRecuceCount);
                }
                args.Handled = true;
            };

            // Left and Right switch between the card list and the count box; Up and Down move
            // within the current mode.
            lvSecondaryCard.PreviewKeyDown += (sender, e) =>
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
            SelectInputBox(etNo);
        }

        private void OnClickQuery()
        {
            if (mIsClosing) return;
            // When the count box is active and filled and a member is loaded, this asks for
            // confirmation and writes off instead of querying. Cancel reselects the count box,
            // which resets mRestInput, so the next digit replaces the count.
            if (mCurTextBox == etRecuceCount && StringExtensions.NotEmpty(etRecuceCount.Text) && mMember != null)
            {
                this.AlertDialog("确认核销" + etRecuceCount.Text + "次吗", OnClickWriteOff, 
                    () => {
                        SelectInputBox(etRecuceCount);
                    },"确定","取消", "");
                return;
            }

            var no = etNo.Text;
            if (string.IsNullOrEmpty(no))
            {
                ToastWaring("卡号不能为空", 2);
                return;
            }

            // The result callback checks isClosed so that a reply arriving after close leaves the
            // UI alone. On success the new member replaces any previous one, and the card list is
            // reloaded for it.
            TaskManager.Get()
                .Enqueue(new QueryMemberTask(no), result =>
                {
                    if (isClosed) return;
                    if (result.IsSucceed)
                    {
                        mMember = result.Data;
                        RefreshUI();
                        GetSecondCard();//计次卡
                        SelectInputBox(etRecuceCount);
                    }
                    else
                    {
                        ToastWaring(result.ErrMsg, 2);
                    }
                });
        }

        /// <summary>
        /// Loads the member's count cards. An empty list clears the shown list and selection. On
        /// failure, the previous list stays shown.
        /// </summary>
        private void GetSecondCard()
        {
            // 计次卡
            if (mMember == null) return;
            // Only the success path is handled; null is passed as the error callback.
            HttpRequester.Post<GetSecondaryCardResult>(ApiClient.GET_VIP_COUNT_CARD_LIST, Map("card_no", mMember.getCardNo()),
                delegate (GetSecondaryCardResult data)
                {
                    if (isClosed) return;
                    if (!data.IsSucceed())
                    {
                        return;
                    }
                    List<SecondaryCard> list = data.list;
                    if (null == list || list.Count == 0)
                    {
                        MSecondaryCardList = new List<SecondaryCard>();
                        lvSecondaryCard.ItemsSource = MSecondaryCardList;
                        mSecondaryCard = null;
                        btSurplusCount.Text = "";
                        ToastWaring("当前会员无次卡", 2);
                        return;
                    }

                    MSecondaryCardList = data.list;
                    lvSecondaryCard.ItemsSource = MSecondaryCardList;
                    // Selecting the first card and calling SetSelected makes it the write-off
                    // target and shows its remaining count.
                    lvSecondaryCard.SelectedIndex = 0;
                    lvSecondaryCard.Focus();
                    SetSelected();
                },
                 null);
        }

        /// <summary>
        /// Expire date and ID card are always shown empty; a null member blanks every field but
        /// leaves etNo as it is.
        /// </summary>
        private void RefreshUI()
        {
            var data = mMember;
            var cardNo = "";
            var name = "";
            var limitDate = "";
            var idCard = "";
            var mobile = "";

            if (data != null)
            {
                cardNo = data.getCardNo();
                name = data.name;
                mobile = Utils.GetMaskTel(data.tel);
                etNo.Text = cardNo;
            }
            fieldNo.FieldValue = cardNo;
            fieldName.FieldValue = name;
            fieldExpireTime.FieldValue = limitDate;
            fieldIDCard.FieldValue = idCard;
            fieldTel.FieldValue = mobile;
        }

        /// <summary>
        /// 核销
        /// </summary>
        private void OnClickWriteOff()
        {
            // Checks run in this order: no request in flight, member loaded, count present, parsed
            // count positive, card chosen, card not expired, count not above the remaining uses.
            if (WriteOffing) return;
            if (mMember == null)
            {
                ToastWaring("请先查询会员", 2);
                return;
            }
            var count = etRecuceCount.Text;
            if (count.IsEmpty())
            {
                ToastWaring("扣减次数不能为空", 2);
                return;
            }

            // The entered count and surplus_num both go through parse2fen, so the comparison below
            // is made on the same scale.
            int parseInt = DecimalUtils.parse2fen(count);
            if (parseInt <= 0)
            {
                ToastWaring("扣减次数填写有误", 2);
                return;
            }

            // With no card chosen, this returns without a message.
            if (mSecondaryCard == null) return;
            var deadline_date = mSecondaryCard.deadline_date;
            DateTime deadline;
            // The deadline is parsed as yyyy-MM-dd; an empty or unparsable deadline counts as no
            // expiry. Only dates are compared, so a card is still usable on its deadline day and
            // is rejected from the next day.
            if (deadline_date.NotEmpty() && DateTime.TryParseExact(deadline_date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out deadline))
            {
                DateTime now = DateTime.Now.Date;
                if (now > deadline)
                {
                    ToastWaring("当前次卡已过期，不可使用", 2);
                    return;
                }
            }
            if (parseInt > DecimalUtils.parse2fen(mSecondaryCard.surplus_num))
            {
                ToastWaring("扣减次数大于次卡剩余次数", 2);
                return;
            }

            WriteOffing = true;
            ParamsMap paramsMap= new ParamsMap();
            paramsMap.Put("card_no", mMember.getCardNo());
            paramsMap.Put("id", mSecondaryCard.id);
            // The raw text of the count box is sent, not the parsed value.
            paramsMap.Put("num", count);
            HttpRequester.Post<WriteOffResult>(ApiClient.CONSUME_COUNT_CARD, paramsMap, delegate (WriteOffResult data)
            {
                if (isClosed) return;
                
                if (data.IsSucceed())
                {
                    // After success, queries stop, the ticket prints, the remaining count from the
                    // returned order is shown, and the dialog closes after five seconds.
                    // WriteOffing stays true, which blocks a repeat.
                    mIsClosing = true;
                    var info = $"本次使用[{mSecondaryCard.name}]{count}次";
                    PrintOrder(data.order,info);
                    ToastSuccess($"核销成功，剩余{data.order.surplus_num}次", 2);
                    DelayClose(5, time =>
                    {
                        // Each countdown tick is marshalled to the UI thread before it updates
                        // tvClose.
                        RunOnUiThread(() =>
                        {
                            tvClose.Text = string.Format("{0}秒后关闭", time);
                        });
                    });
                    return;
                }

                WriteOffing = false;
                ToastWaring(data.getErrMsg(), 2);
            }, err =>
            {
                WriteOffing = false;
                ToastWaring(err, 2);
            });
        }

        private void PrintOrder(WriteOff order, string info)
        {
            if (order == null) return;
            try
            {
                var text = SecondaryCartTicketFormat.WriteOffOrder(order, info, mMember, false);
                // The print queue key depends on whether PrintType is above zero. A failure while
                // formatting or queueing only raises a toast; the write-off itself has already
                // succeeded.
                var key = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
                TaskManager.Get().Add2Stack(new PrintTicketByFormatTextTask(text), key, 50);
            }
            catch (Exception e)
            {
                ToastWaring("打印失败," + e.Message, 2);
            }
        }

        private void Up()
        {
            // With a box active, this steps to the previous box and wraps: from etNo (index 0) it
            // goes to etRecuceCount (index 1). Otherwise the list selection moves up one row and
            // stops at the top.
            if (mCurTextBox != null)
            {
                var size = mListTextBox.Count;
                if (size == 0)
                {
                    return;
                }
                var currIndex = mListTextBox.IndexOf(mCurTextBox);
                currIndex--;
                if (currIndex < 0)
                {
                    currIndex = size - 1;
                }
                SelectInputBox(mListTextBox[currIndex]);
            }
            else
            {
                int index = lvSecondaryCard.SelectedIndex;
                if(index > 0)
                {
                    index--;
                    lvSecondaryCard.SelectedIndex = index;
                    lvSecondaryCard.Focus();
                    SetSelected();
                    OnAutoScrollToCurrentItem(lvSecondaryCard, index);
                }
            }
        }

        protected void Down()
        {
            // From etRecuceCount (index 1) this wraps to etNo (index 0). In the list, count holds
            // the last index, so the selection stops at the final row.
            if (mCurTextBox != null)
            {
                var size = mListTextBox.Count;
                if (size == 0)
                {
                    return;
                }
                var currIndex = mListTextBox.IndexOf(mCurTextBox);
                currIndex++;
                if (currIndex > size - 1)
                {
                    currIndex = 0;
                }
                SelectInputBox(mListTextBox[currIndex]);
            }
            else
            {
                int index = lvSecondaryCard.SelectedIndex;
                int count = lvSecondaryCard.Items.Count - 1;
                if (index == count) return;
                if (index < count)
                {
                    index++;
                }
                lvSecondaryCard.SelectedIndex = index;
                lvSecondaryCard.Focus();
                SetSelected();
                OnAutoScrollToCurrentItem(lvSecondaryCard, index);
            }
        }

        protected void Left()
        {
            // Acts only while the list itself holds keyboard focus.
            if (!lvSecondaryCard.IsFocused) return;
            etRecuceCount.Focus();
            SelectInputBox(etRecuceCount);
        }

        protected void Right()
        {
            // Leaves input mode even when the list is empty.
            mCurTextBox = null;
            if (!lvSecondaryCard.HasItems) return;
            lvSecondaryCard.SelectedIndex = 0;
            lvSecondaryCard.Focus();
            SetSelected();
        }

        public void SetSelected()
        {
            var dt = lvSecondaryCard.SelectedItem;
            var secondaryCard = dt as SecondaryCard;
            // A selection that is not a card, or no selection, keeps the previous mSecondaryCard
            // and count.
            if (secondaryCard == null) return;

            mSecondaryCard = secondaryCard;
            btSurplusCount.Text = secondaryCard.surplus_num;
        }

        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        protected void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            foreach (var etBox in mListTextBox)
            {
                etBox.BorderBrush = BrushUnselect;
            }
            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }

        /// <summary>
        /// Physical keyboard characters reach Append as well as keypad digits.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            Append(e.Text);
        }

        private void Append(string input)
        {
            // Only single characters are accepted, and '.' is refused, so counts are whole
            // numbers. The card number allows 19 characters and the count 3. The length check runs
            // before the replace step, so a full box ignores input even right after it is
            // selected.
            if (!string.IsNullOrEmpty(input) && input.Length <= 1)
            {
                if(input.Equals("."))
                {
                    return;
                }
                TextBox curTextBox = mCurTextBox;
                if (curTextBox == null)
                {
                    return;
                }
                string curText = curTextBox.Text;
                int curLength = curText.Length;
                int maxLength = 3;
                if (curTextBox == etNo)
                {
                    maxLength = 19;
                }
                if (curLength >= maxLength)
                {
                    return;
                }
                if (mRestInput)
                {
                    curTextBox.Text = input;
                    mRestInput = false;
                }
                else
                {
                    var newInputStr = curText + input;
                    curTextBox.Text = newInputStr;
                }
            }
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        /// <summary>
        /// Does nothing, which matches Append refusing '.'.
        /// </summary>
        public void OnClickDot()
        {
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        private void BackSpace()
        {
            if (mCurTextBox == null)
            {
                return;
            }
            var curText = mCurTextBox.Text;
            var length = curText.Length;
            // Drops the last character; an empty box stays empty, and mRestInput is not cleared.
            if (length > 0) mCurTextBox.Text = curText.Substring(0, length - 1);
        }

        public void OnClickFunctionButton()
        {
            // Bound to F11 and the keypad's function key; it clears only the active box.
            mCurTextBox?.Clear();
        }

        public void OnClickConfirm()
        {
            OnClickQuery();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Toasts target this dialog's GrowlPanel only while the dialog is active.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }

        public void OnReadSuc(string data)
        {
            if (isClosed && string.IsNullOrEmpty(data)) return;
            // The read card number replaces etNo and runs a query on the UI thread. If the count
            // box is active and filled with a member loaded, OnClickQuery asks to confirm a
            // write-off instead.
            RunOnUiThread(() =>
            {
                etNo.Text = data;
                OnClickQuery();
            });
        }

        public void OnReadFail(string errMsg)
        {
            if (isClosed) return;
            RunOnUiThread(() =>
            {
                ToastWaring(errMsg, 2);
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregistering stops the reader from calling into the closed dialog.
            ICReaderManager.Get().UnRegisterWatcher(this);
            base.OnClosed(e);
        }
    }
}
