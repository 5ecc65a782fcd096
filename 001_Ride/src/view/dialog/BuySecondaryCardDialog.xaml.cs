/*
 * Sells a prepaid count-card package to a member from a dialog. After it opens, the package list
 * is fetched from the server and the first package is selected, which copies its price into
 * etPayPrice. The member's card number can be typed, entered on the on-screen keypad or read by
 * the IC reader. Enter and F4 work in two stages: they first look up the member, and once a member
 * and a price are present they start payment. Scan-code payment is handed to
 * BuySecondaryCardMicroPayDialog, and other methods post the purchase directly. mIsPaying blocks
 * repeat submissions, and on success a ticket is printed and a five-second delayed close starts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.printer;
using Ride.hardware.reader;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using Ride.view.window;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.dialog
{
    /**
     * 买次卡
     */
    public partial class BuySecondaryCardDialog : BaseDialog, KeyboardEventListener, ReaderWatcher
    {


        /// <summary>
        /// Boxes that take the border highlight and mouse selection; only etNo is listed here.
        /// </summary>
        protected List<TextBox> mListTextBox;
        /// <summary>
        /// Box that receives keypad and typed characters; when null, all input is ignored.
        /// </summary>
        protected TextBox mCurTextBox;
        /// <summary>
        /// When true, the next accepted character replaces the box content instead of being
        /// appended; it is set whenever a box is selected and cleared by the first character.
        /// </summary>
        private bool mRestInput;
        /// <summary>
        /// Set just before a payment is sent and cleared on failure or when the micro-pay dialog
        /// closes; while set, OnClickQuery and OnClickRecharge return early.
        /// </summary>
        private bool mIsPaying;

        /// <summary>
        /// Member from the last successful query; while null, Enter queries instead of paying.
        /// </summary>
        private Member mMember;
        protected List<PayItemModel> mListPayItem;
        protected PayItemModel mCurPayItem;

        /// <summary>
        /// Package taken from lvSecondaryCard by SetSelected; purchase is refused while it is null.
        /// </summary>
        private SecondaryCard mSecondaryCard;
        private List<SecondaryCard> MSecondaryCardList;

        protected SolidColorBrush BrushUnselect = new SolidColorBrush() { Color = Colors.LightGray };
        protected SolidColorBrush BrushSelect = new SolidColorBrush() { Color = Color.FromRgb(80, 187, 123) };

        public BuySecondaryCardDialog(System.Windows.Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            double width = SystemParameters.PrimaryScreenWidth;
            double height = SystemParameters.PrimaryScreenHeight;
            // A primary screen of 800x600, within one pixel each way, switches the dialog to full
            // screen.
            if (Math.Abs(width - 800) < 1 && Math.Abs(height - 600) < 1)
            {
                FullScreen(true);
            }
            // InitView selects mListPayItem[0], so this list must not be empty.
            mListPayItem = new List<PayItemModel>(Ride.global.Global.getDefaultPayItemListV2());
            mListTextBox = new List<TextBox>() { etNo };

            MSecondaryCardList = new List<SecondaryCard>();

            Map<Key, Action> paramsMap = new Map<Key, Action>();
            foreach (var item in mListPayItem)
            {
                // C# foreach gives each iteration its own item variable, so each hotkey selects
                // its own pay item.
                paramsMap.Put(item.HotKey, () => SelectPayItem(item));
            }
            paramsMap.Put(Key.F11, OnClickFunctionButton);
            paramsMap.Put(Key.Back, BackSpace);
            // Enter and F4 both go to OnClickQuery, which queries or pays depending on whether a
            // member and price are set.
            paramsMap.Put(Key.Enter, OnClickQuery);
            paramsMap.Put(Key.Escape, Close);
            paramsMap.Put(Key.Up, Up);
            paramsMap.Put(Key.Down, Down);
            paramsMap.Put(Key.F3, OnClickRecharge);
            paramsMap.Put(Key.F4, OnClickQuery);
            HotKeyManager.Get().Register(this, paramsMap);

            // Registration routes card reads to OnReadSuc and OnReadFail; OnClosed removes it.
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning();
        }

        public override void InitView()
        {
            ListPayItem.ItemsSource = mListPayItem;
            ListPayItem.Items.Refresh();
            // Tunnel handler: ContainerFromElement maps the clicked element to its ListBoxItem,
            // and clicks outside any item return without marking the event handled.
            ListPayItem.PreviewMouseLeftButtonDown += delegate (object o, MouseButtonEventArgs e)
            {
                var obj = ItemsControl.ContainerFromElement(ListPayItem, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (obj == null) return;
                if (obj.DataContext is PayItemModel data) SelectPayItem(data);
                e.Handled = true;
            };

            crlKeyboard.SetListener(this);
            // The function key calls OnClickFunctionButton, which clears the current box.
            crlKeyboard.SetFnText("清空(F11)");

            MouseButtonEventHandler edittextOnClick = delegate (object sender, MouseButtonEventArgs args)
            {
                SelectInputBox((TextBox)sender);
                args.Handled = true;
            };
            foreach (var e in mListTextBox)
            {
                e.MouseLeftButtonDown += edittextOnClick;
            }
            ViewOnClick.OnClickDown(tvClose, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(Query, delegate (object sender, MouseButtonEventArgs args)
            {
                OnClickQuery();
                args.Handled = true;
            });
            rbWriteOff.Click += delegate (object sender, RoutedEventArgs args)
            {
                OnClickRecharge();
                args.Handled = true;
            };
            // Clicking a package marks its row selected, refreshes the price, and returns the
            // keypad to the card number box.
            this.lvSecondaryCard.PreviewMouseLeftButtonUp += delegate (object sender, MouseButtonEventArgs args)
            {
                var obj = ItemsControl.ContainerFromElement(lvSecondaryCard, args.OriginalSource as DependencyObject) as ListBoxItem;
                if (obj == null) return;
                obj.IsSelected = true;
                if (obj.DataContext is SecondaryCard data)
                {
                    SetSelected();
                    SelectInputBox(etNo);
                }
                args.Handled = true;
            };
            // Checks the live key state, so Up and Down move the selection, Left goes back to etNo
            // and Right jumps to the first package.
            this.lvSecondaryCard.PreviewKeyDown += delegate (object sender, KeyEventArgs e)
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
            // Starting state: the card number box is active and the first pay item is chosen.
            SelectInputBox(etNo);
            SelectPayItem(mListPayItem[0]);
        }

        protected override void AfterInit()
        {
            // The isClosed check drops the reply if the dialog was closed while the request was
            // running.
            HttpRequester.Post<GetSecondaryCardResult>(ApiClient.COUNT_CARD_LIST, Map(),
            data =>
            {

                if (isClosed) return;
                if (data.IsSucceed())
                {
                    List<SecondaryCard> list = (data.list);
                    if (list != null && list.Count > 0)
                    {
                        MSecondaryCardList = data.list;
                        lvSecondaryCard.ItemsSource = MSecondaryCardList;
                        // Selecting index 0 and calling SetSelected fills the price field straight
                        // away.
                        lvSecondaryCard.SelectedIndex = 0;
                        lvSecondaryCard.Focus();
                        SetSelected();
                    }
                    else
                    {
                        ToastWaring("该门店未配置次卡套餐，请前往后台新增次卡套餐");
                    }
                }
                else
                {
                    ToastWaring(data.getErrMsg());
                }
            });
        }

        protected void SelectPayItem(PayItemModel payItem)
        {
            // Single selection: every flag is cleared, then only the chosen item is set, and
            // Refresh redraws the list so the flags show.
            mListPayItem.ForEach((PayItemModel p) => p.Selected = false);  
            payItem.Selected = true;
            mCurPayItem = payItem;
            ListPayItem.Items.Refresh();
        }
        private void RefreshUI()
        {
            // Expiry time and ID card are always shown blank; with no member, every field is blank
            // and etNo is left untouched.
            var member = mMember;
            var no = "";
            var name = "";
            var expireTime = "";
            var idCard = "";
            var tel = "";
            if (member != null)
            {
                no = member.getCardNo();
                name = member.name;
                tel = Utils.GetMaskTel(member.tel);
                // Puts the member's card number back into the input box.
                etNo.Text = no;
            }
            fieldNo.FieldValue = no;
            fieldName.FieldValue = name;
            fieldExpireTime.FieldValue = expireTime;
            fieldIDCard.FieldValue = idCard;
            fieldTel.FieldValue = tel;
        }

        protected void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            foreach (var textBox in mListTextBox)
            {
                textBox.BorderBrush = BrushUnselect;
            }
            // Only the chosen box keeps the green border; the others turn light gray.
            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }


        private void Up()
        {
            var index = this.lvSecondaryCard.SelectedIndex;
            // At the first row, or with nothing selected (-1), nothing changes.
            if (index <= 0)
                return;
            index--;
            this.lvSecondaryCard.SelectedIndex = index;
            this.lvSecondaryCard.Focus();
            SetSelected();
            OnAutoScrollToCurrentItem(this.lvSecondaryCard, index);
        }

        public void SetSelected()
        {
            // Non-package or null selections leave mSecondaryCard and the price unchanged.
            var obj = this.lvSecondaryCard.SelectedItem;
            if (!(obj is SecondaryCard data))
                return;
            mSecondaryCard = data;
            // The selected package's price becomes the amount charged in OnClickRecharge.
            this.etPayPrice.Text = StringExtensions.Format2(data.price);
        }

        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Out-of-range indexes, or a missing list, are ignored so ScrollIntoView is never
            // given a bad item.
            if (listBox?.Items == null || listBox.Items.Count <= index || index < 0)
                return;
            listBox.ScrollIntoView(listBox.Items[index]);
        }

        protected void Down()
        {
            var index = this.lvSecondaryCard.SelectedIndex;
            // With 3 items MaxIndex is 2: index 2 stops and index -1 moves to 0. With an empty
            // list MaxIndex is -1, which equals the unselected index, so the method returns.
            var MaxIndex = lvSecondaryCard.Items.Count - 1;
            if (index == MaxIndex)
                return;
            
            if (index < MaxIndex) 
                index++;

            this.lvSecondaryCard.SelectedIndex = index;
            this.lvSecondaryCard.Focus();
            SetSelected();
            OnAutoScrollToCurrentItem(this.lvSecondaryCard, index);
        }
        protected void Left()
        {
            // Acts only while the list itself has keyboard focus.
            if (!lvSecondaryCard.IsFocused)
                return;
            SelectInputBox(etNo);
        }
        protected void Right()
        {
            // Detaching the keypad means typed digits are ignored until a box is clicked or
            // selected again.
            mCurTextBox = null;
            if (!lvSecondaryCard.HasItems)
                return;
            this.lvSecondaryCard.SelectedIndex = 0;
            this.lvSecondaryCard.Focus();
            SetSelected();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Physical keyboard text and keypad digits both go through Append.
            Append(e.Text);
        }

        private void Append(string input)
        {
            // Only single characters other than '.' are accepted, so dots and multi-character text
            // are dropped.
            if (StringExtensions.NotEmpty(input) && input.Length <= 1 && !input.Equals("."))
            {
                TextBox et = mCurTextBox;
                if (et == null)
                {
                    return;
                }
                string oldStr = et.Text;
                int len = oldStr.Length;
                // The card number box holds up to 19 characters and any other box up to 3. The
                // length check runs before the replace-first-character step, so a full box is not
                // overwritten.
                int maxLen = 3;
                if (et == etNo)
                {
                    maxLen = 19;
                }

                if (len >= maxLen)
                {
                    return;
                }


                if (mRestInput)
                {
                    et.Text = input;
                    mRestInput = false;
                    return;
                }
                string newStr = oldStr + input;
                et.Text = newStr;
            }
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        /// <summary>
        /// The dot key does nothing, matching Append's rejection of '.'.
        /// </summary>
        public void OnClickDot()
        {

        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        public void OnClickFunctionButton()
        {
            mCurTextBox?.Clear();
        }

        public void OnClickConfirm()
        {
            OnClickQuery();
        }

        private void BackSpace()
        {
            if (mCurTextBox == null)
            {
                return;
            }
            string str = mCurTextBox.Text;
            int len = str.Length;
            // Drops the last character; an empty box is left as it is.
            if (len > 0)
                mCurTextBox.Text = str.Substring(0, len - 1);
        }

        private void OnClickQuery()
        {
            if (mIsPaying)
                return;
            // Payment stage: scan-code payment goes straight to OnClickRecharge, while other
            // methods ask for confirmation first, and cancelling moves the highlight to
            // etPayPrice. While a member is loaded and a price is shown, Enter does not query
            // again, even if etNo was edited.
            if (etPayPrice.Text.NotEmpty() && mMember != null)
            {
                if (mCurPayItem.Name.Equals("刷码支付"))
                {
                    OnClickRecharge();
                }
                else
                {
                    mIsPaying = false;
                    this.AlertDialog($"确认使用{mCurPayItem.Name}支付吗", OnClickRecharge, () => { SelectInputBox(this.etPayPrice); }, "确定");
                }
                return;
            }
            // Query stage: the member lookup runs through the task queue, and its reply is ignored
            // once the dialog is closed.
            string cardNo = this.etNo.Text;
            if (string.IsNullOrEmpty(cardNo))
            {
                ToastWaring("卡号不能为空");
                return;
            }
            TaskManager.Get().Enqueue(new QueryMemberTask(cardNo), (result) =>
            {
                if (isClosed) return;
                if (result.IsSucceed)
                {
                    mMember = result.Data;
                    RefreshUI();
                }
                else
                {
                    ToastWaring(result.ErrMsg);
                }
            });
        }

        private void OnClickRecharge()
        {
            // Checks run in order (member, pay item, paying flag, package, amount), and the first
            // failure shows a toast and returns.
            Member member = mMember;
            if (member == null)
            { 
                ToastWaring("请先查找会员");
                return;

            }
            if (mCurPayItem == null)
            {
                ToastWaring("未选择支付方式");
                return;
            }

            if (mIsPaying)
            {
                ToastWaring("正在支付，请稍后");
                return;
            }
            if (mSecondaryCard == null)
            {
                ToastWaring("未选择次卡套餐，请先选择");
                return;
            }
            decimal rechargeFee = new decimal(DecimalUtils.Trim(etPayPrice.Text));
            // Zero or negative amounts are rejected before any request is made.
            if (rechargeFee <= 0)
            {
                ToastWaring("错误的金额");
                return;
            }
            string userOrEmployeeId = LoginWindow.staffid;
            // The logged-in staff id is resolved through shop config to the staff record's id, or
            // to an empty string when no staff matches.
            string userOrEmployeeNo = ShopConfigUtils.Get().GetStaffByNo(userOrEmployeeId)?.id ?? "";
            switch (mCurPayItem.Name)         
            {
                case "余额支付":

                    // For balance payment, "*" in any wallet field refuses the sale. Otherwise the
                    // price is compared with wallet: a price of 100 against a wallet of 80 is
                    // refused with a toast showing 80.
                    if ("*".Equals(member.wallet) || "*".Equals(member.cash_balance) || "*".Equals(member.present_wallet))
                    {
                        ToastWaring("禁止非开卡门店充值消费");
                        return;
                    }

                    if (DecimalUtils.Trim(etPayPrice.Text) > DecimalUtils.Trim(member.wallet))
                    {
                        ToastWaring("会员余额不足,剩余余额：" + member.wallet);
                        return;
                    }
                    break;

            }

            // Set before both payment paths, so repeated Enter or F3 presses are refused while a
            // payment is in flight.
            mIsPaying = true;
            if (mCurPayItem.Name.Equals("刷码支付")) {
                // The micro-pay dialog carries out the payment; its Closed handler clears
                // mIsPaying whatever the outcome.
                var dialog = new BuySecondaryCardMicroPayDialog(mSecondaryCard.id, member.getCardNo(), userOrEmployeeNo, etPayPrice.Text, this);
                dialog.Closed += delegate (object sender, EventArgs args) {
                    mIsPaying = false;
                };
                dialog.SetListener(delegate (BuySecondaryCardResult result)
                {
                    if (result.IsSucceed())
                    {
                        PrintOrder(result.order_detail);
                        ToastSuccess("购买成功");
                        // DelayClose runs for 5 seconds and passes a time value that the label
                        // shows on the UI thread.
                        DelayClose(5, delegate (int time)
                        {
                            RunOnUiThread(delegate ()
                            {
                                tvClose.Text = string.Format("{0}秒后关闭", time);
                            });
                        });
                    }
                    else
                    {
                        mIsPaying = false;
                        ToastWaring(result.getErrMsg());
                    }
                });
                dialog.ShowDialog();
                return;
            }
            // Non-scan payments post the card number, package id, pay method name and staff id to
            // the purchase endpoint.
            ParamsMap param = new ParamsMap();
            param.Put("card_no", member.card_no);
            param.Put("count_card_id", mSecondaryCard.id);
            param.Put("pay_method", mCurPayItem.Name);
            param.Put("sale_staff_id", userOrEmployeeNo);
            HttpRequester.Post<BuySecondaryCardResult>(ApiClient.BUY_COUNT_CARD, param,
            data =>
            {

                if (isClosed) return;

                if (data.IsSucceed())
                {
                    // For a pay item named 会员余额, the local wallet is reduced by the package price;
                    // for example, 200 minus 50 gives 150.
                    if (mCurPayItem.Name.Equals("会员余额"))
                    {
                        mMember.wallet = DecimalUtils.Format(DecimalUtils.Trim(mMember.wallet) - DecimalUtils.Trim(mSecondaryCard.price));
                    }
                    PrintOrder(data.order_detail);
                    ToastSuccess("购买成功");
                    DelayClose(5, delegate (int time)
                    {
                        RunOnUiThread(delegate ()
                        {
                            tvClose.Text = string.Format("{0}秒后关闭", time);
                        });
                    });
                }
                else
                {
                    // Only failure clears the flag, so the user can retry; on success it stays set
                    // while the dialog counts down.
                    mIsPaying = false;
                    ToastWaring(data.getErrMsg());
                }
            });
        }
        private void PrintOrder(BuySecondaryCardInfo order)
        {
            // Without order details, nothing is printed.
            if (order == null)
                return;
            try
            {
                var printStr = SecondaryCartTicketFormat.BuySecondaryCardOrder(order, mMember, false);
                // A PrintType above zero sends the ticket to the "PrintBuySecondaryCardlpt" queue
                // key, and otherwise to "lpt". Any exception from formatting or queuing becomes a
                // toast.
                var printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "PrintBuySecondaryCardlpt" : "lpt";
                TaskManager.Get().Add2Stack(new PrintTicketByFormatTextTask(printStr), printer);
            }
            catch (Exception e)
            {
                ToastWaring("打印失败," + e.Message);
            }
        }


        public void OnReadSuc(string data)
        {
            // Empty reads and reads after closing are dropped; otherwise the number is filled in
            // and OnClickQuery runs on the UI thread.
            if (!isClosed && !data.IsEmpty())
            {
                RunOnUiThread(delegate ()
                {
                    etNo.Text = data;
                    OnClickQuery();
                });
            }
        }

        public void OnReadFail(string errMsg)
        {
            if (!isClosed)
            {
                RunOnUiThread(delegate ()
                {
                    ToastWaring(errMsg);
                });
            }
        }


        protected override void OnClosed(EventArgs e)
        {
            // Stops reader callbacks from reaching a closed dialog.
            ICReaderManager.Get().UnRegisterWatcher(this);
            base.OnClosed(e);
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // While the dialog is active, Growl toasts appear in its GrowlPanel; the parent is
            // released again on deactivation.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
