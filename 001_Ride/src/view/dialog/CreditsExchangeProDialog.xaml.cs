/*
 * Looks up a member by card number, then lets them exchange bonus points for products chosen from
 * a list. The card number can be typed, entered on the on-screen keypad, or read from the IC card
 * reader, and a query loads the member into mMember. Up and Down move a single selection between
 * the card box and the product rows, tracked by isSelectInput. F3 or a row click sets a product's
 * quantity and checks it. Enter sends all checked products after a points check and a
 * confirmation. A successful exchange is copied to BonusSwitchProList, which is the only list
 * PrintTicket prints, so reprinting needs a prior exchange in this dialog.
 */
using HandyControl.Controls;
using Ride.hardware.printer;
using Ride.hardware.reader;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.Result;
using Ride.util;
using Ride.view.control.keyboard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Window = System.Windows.Window;

namespace Ride.view.dialog
{
    public partial class CreditsExchangeProDialog : BaseDialog, KeyboardEventListener, ReaderWatcher
    {
        /// <summary>
        /// Member from the last successful query; null until then, and OnEnter treats null as
        /// "query first".
        /// </summary>
        private Member mMember;
        /// <summary>
        /// Products returned by the server and bound to the list; their isCheck and exchangeNum are
        /// changed in place by EditNeedNum.
        /// </summary>
        private List<BonusSwitchPro> mBonusSwitchProList;
        /// <summary>
        /// Products of the last successful exchange, set only after the server accepts it;
        /// PrintTicket reads this, not the on-screen list.
        /// </summary>
        private List<BonusSwitchPro> BonusSwitchProList;
        /// <summary>
        /// True while the card box is the target of Up/Down navigation, false while a list row is.
        /// </summary>
        private bool isSelectInput = true;
        protected SolidColorBrush BrushUnselect = new SolidColorBrush { Color = Colors.LightGray };
        protected SolidColorBrush BrushSelect = new SolidColorBrush { Color = Color.FromRgb(80, 187, 123) };

        public CreditsExchangeProDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // The watcher is registered before the reader is opened, so card reads go to OnReadSuc
            // and OnReadFail below.
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning();

            // Only page 1 with at most 30 products is requested; nothing in this dialog loads
            // further pages.
            var postData = Map();
            postData.Put("_page", "1");
            postData.Put("_page_size", "30");
            HttpRequester.Post<GetBonusSwitchProResult>(ApiClient.GET_BONUS_SWITCH_PRO, postData,
                (data) =>
                {
                    // The reply can arrive after the dialog has closed, so controls are left
                    // untouched then.
                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        mBonusSwitchProList = data.result.data;
                        lvBonusSwitchPro.ItemsSource = mBonusSwitchProList;
                    }
                    else
                    {
                        ToastWaring("获取兑换积分商品异常，" + data.getErrMsg());
                    }
                });

            var actions = new Map<Key, Action>();
            actions.Put(Key.F4, OnClickQuery, KeyAlreadyExistAction.REPLACE);
            actions.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            // F3 acts on the selected row only; with SelectedIndex -1 (card box active) nothing
            // happens.
            actions.Put(Key.F3, () => {
                var selectedItem = lvBonusSwitchPro.SelectedItem;
                if (selectedItem is BonusSwitchPro item) EditNeedNum(item);
            }, KeyAlreadyExistAction.REPLACE);
            actions.Put(Key.Enter, OnEnter, KeyAlreadyExistAction.REPLACE);
            // The reprint key comes from MainShotCut, so it matches the label set on tvPrint in
            // InitView.
            actions.Put(MainShotCut.Get().PrintLastOrder, () => PrintTicket(true), KeyAlreadyExistAction.REPLACE);
            actions.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            actions.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, actions);
        }

        public override void InitView()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            // Fills the screen only when the primary screen is 800x600, with a tolerance of under
            // one pixel per side.
            if (Math.Abs(screenWidth - 800) < 1 && Math.Abs(screenHeight - 600) < 1) FullScreen(true);

            tvClose.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            Query.OnClickDown((sender, args) =>
            {
                OnClickQuery();
                args.Handled = true;
            });
            // Clicking the card box hands navigation back to it and clears the list selection, so
            // the next Down starts again from row 0.
            etNo.OnClickDown((sender, args) =>
            {
                etNo.Focus();
                etNo.BorderBrush = BrushSelect;
                isSelectInput = true;
                lvBonusSwitchPro.SelectedIndex = -1;
                args.Handled = true;
            });
            gPrint.OnClickDown((sender, args) =>
            {
                PrintTicket(true);
                args.Handled = true;
            });
            // Keys pressed while the list has focus are handed to HotKeyManager for this dialog,
            // so Up, Down, F3 and Enter reach the registered actions.
            lvBonusSwitchPro.PreviewKeyDown += EditOnPreviewKeyDown;

            //快捷键配置
            tvPrint.Text = "重打(" + GetKeyString(MainShotCut.Get().PrintLastOrder) + ")";

            // The on-screen keypad reports to the KeyboardEventListener methods below, and its
            // function key clears the card box.
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");

            etNo.Focus();
            etNo.BorderBrush = BrushSelect;
        }

        private void EditOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e, true);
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

        public void OnClickFunctionButton()
        {
            etNo.Clear();
        }

        public void OnClickConfirm()
        {
            OnEnter();
        }

        private void BackSpace()
        {
            string text = etNo.Text;
            int length = text.Length;
            // Removes the last character; an empty box is left as it is.
            if (length > 0) etNo.Text = text.Substring(0, length - 1);
        }

        private void Append(string input)
        {
            // Only single characters are accepted, so multi-character text input is dropped whole.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;

            var it = etNo;
            if (it == null) return;
            string text = it.Text;
            int length = text.Length;
            // The card box is capped at 20 characters; further input is ignored.
            if (length >= 20) return;
            bool isDot = input.Equals(".");
            // Dots are rejected, so OnClickDot never changes the box; any other single character,
            // letters included, is appended.
            if (isDot) return;
            string text1 = text + input;
            it.Text = text1;
        }

        public void OnReadSuc(string data)
        {
            // Reader callbacks are marshalled to the UI thread, where the read value replaces the
            // box text and a query starts at once.
            if (!isClosed && !string.IsNullOrEmpty(data))
            {
                RunOnUiThread(() =>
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
                RunOnUiThread(() => {
                    ToastWaring(errMsg);
                });
            }
        }

        /// <summary>
        /// The first Down from the card box deselects it and selects row 0 if there are rows. Later
        /// presses move down one row and stop at the last, so with 3 rows index 2 stays at 2.
        /// </summary>
        private void Down()
        {
            if(isSelectInput)
            {
                isSelectInput = false;
                etNo.BorderBrush = BrushUnselect;
                if (!lvBonusSwitchPro.HasItems) return;
                lvBonusSwitchPro.Focus();
                lvBonusSwitchPro.SelectedIndex = 0;
            }
            else
            {
                if (!lvBonusSwitchPro.HasItems) return;
                lvBonusSwitchPro.Focus();
                var index = lvBonusSwitchPro.SelectedIndex;
                if (index >= lvBonusSwitchPro.Items.Count - 1) return;
                lvBonusSwitchPro.SelectedIndex = index + 1;
                OnAutoScrollToCurrentItem(lvBonusSwitchPro, index + 1);
            }
        }

        /// <summary>
        /// Up returns to the card box when the list is empty or row 0 is selected, clearing the
        /// selection. Otherwise it moves up one row, and while the card box is already active it
        /// does nothing.
        /// </summary>
        private void Up()
        {
            if(!lvBonusSwitchPro.HasItems)
            {
                isSelectInput = true;
                lvBonusSwitchPro.SelectedIndex = -1;
                etNo.BorderBrush = BrushSelect;
            }
            else
            {
                if (isSelectInput) return;
                if(lvBonusSwitchPro.SelectedIndex <= 0)
                {
                    isSelectInput = true;
                    lvBonusSwitchPro.SelectedIndex = -1;
                    etNo.BorderBrush = BrushSelect;
                    return;
                }

                lvBonusSwitchPro.Focus();
                var index = lvBonusSwitchPro.SelectedIndex;
                if (index == 0) return;
                lvBonusSwitchPro.SelectedIndex = index - 1;
                OnAutoScrollToCurrentItem(lvBonusSwitchPro, index - 1);
            }          
        }

        /// <summary>
        /// Indexes outside the item range are ignored instead of scrolling.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        /// <summary>
        /// Text typed anywhere in the window goes through Append and is marked handled, so the card
        /// box changes only through Append's length and character rules.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            string input = e.Text;
            Append(input);
            e.Handled = true;
        }

        private void OnEnter()
        {
            // Before a member is loaded, Enter runs the card query instead of an exchange.
            if (mMember == null)
            {
                OnClickQuery();
                return;
            }
            // Only checked products are exchanged; unchecked rows are ignored whatever their
            // quantity.
            List<BonusSwitchPro> selectPros = mBonusSwitchProList?.Where(pro => pro.isCheck == true).ToList();
            if (selectPros == null || selectPros.Count <= 0)
            {
                ToastWaring("请先选择要兑换的商品");
                return;
            }

            var map = Map();
            map.Put("vip_no", mMember.getCardNo());
            float totalBon = 0;
            string des = "";

            List<SwitchPro> pros = new List<SwitchPro>();
            foreach (var pro in selectPros)
            {
                pros.Add(new SwitchPro
                {
                    id = pro.id,
                    num = pro.exchangeNum.Format(),
                    bonus = pro.NeedTotailBonus
                });
                // Points are summed per product after Trim(2). For example, products needing 100
                // and 50 give 150, which is refused below for a member with 120 and accepted for
                // one with 150.
                totalBon += pro.NeedTotailBonus.Trim(2);
                des += "商品" + pro.name + "X" + pro.exchangeNum.Format() + " ";
            }
            if (totalBon > mMember.bonus)
            {
                ToastWaring("当前会员积分不足");
                return;
            }
            // The request carries the card number and a JSON array of SwitchPro entries under
            // "data".
            map.Put("data", pros.ToJson());   

            // Nothing is sent until the confirmation dialog is accepted.
            this.AlertDialog("确认兑换" + des + "吗?", () => {
                HttpRequester.Post<BaseResult>(ApiClient.BONUS_SWITCH_PRO, map, (data) => {
                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        // Set before PrintTicket because PrintTicket prints this field and returns
                        // early while it is empty.
                        BonusSwitchProList = selectPros;
                        PrintTicket();
                        ToastSuccess("兑换成功");
                        // Closes after 5 seconds, showing the remaining count in tvClose on the UI
                        // thread.
                        DelayClose(5, time => {
                            RunOnUiThread(() => {
                                tvClose.Text = string.Format("{0}秒后关闭", time);
                            });
                        });
                    }
                    else
                    {
                        ToastWaring("兑换失败：" + data.getErrMsg());
                    }
                });
            }, null, "确定", "取消", "");
        }

        /// <summary>
        /// One element of the JSON "data" array: product id, formatted quantity and the product's
        /// total points string.
        /// </summary>
        private class SwitchPro
        {
            public string id { get; set; }
            public string num { get; set; }

            public string bonus { get; set; }
        }

        /// <summary>
        /// Does nothing without a member or an earlier successful exchange; any exception from
        /// formatting or printing becomes a warning toast.
        /// </summary>
        private void PrintTicket(bool isReprint = false)
        {
            List<BonusSwitchPro> bonusSwitchPros = BonusSwitchProList;
            if (bonusSwitchPros == null || bonusSwitchPros.Count <= 0 || mMember == null) return;
            try
            {
                List<string[]> printData = ExchangeTicketFormat.ExchangeTicket(BonusSwitchProList, mMember);
                PrintManager.Get().PrintPrintData(printData, isReprint);
            }
            catch (Exception e)
            {
                ToastWaring("打印失败," + e.Message);
            }
        }

        private void OnClickQuery()
        {
            string cardNo = etNo.Text;
            // An empty card box is refused before a query is queued.
            if (string.IsNullOrEmpty(cardNo))
            {
                ToastWaring("卡号不能为空");
                return;
            }

            // The member query runs through TaskManager. Success replaces mMember and redraws the
            // fields, while failure keeps the previous member.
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

        /// <summary>
        /// Shows the member, or blanks every field when mMember is null. The ID card field is
        /// always blank, and balances equal to "*" are shown as "*" instead of being formatted.
        /// </summary>
        private void RefreshUI()
        {
            Member temp = mMember;
            string no = "";
            string name = "";
            string expireTime = "";
            string idCard = "";
            string tel = "";
            string wallet = "";
            string gift = "";
            string bonus = "";

            if (temp != null)
            {
                no = temp.getCardNo();
                name = temp.name;
                tel = temp.tel.GetMaskTel();
                wallet = temp.cash_balance.Equals("*") ? "*" : temp.cash_balance.Format();
                gift = temp.present_wallet.Equals("*") ? "*" : temp.present_wallet.Format();
                bonus = temp.bonus.Format();

                // The box is overwritten with the card number the server returned.
                etNo.Text = no;
                expireTime = temp.expire_time;
            }
            fieldNo.FieldValue = no;
            fieldName.FieldValue = name;
            fieldExpireTime.FieldValue = expireTime;
            fieldIDCard.FieldValue = idCard;
            fieldTel.FieldValue = tel;
            fieldWallet.FieldValue = wallet;
            fieldGift.FieldValue = gift;
            fieldBonus.FieldValue = bonus;
        }

        private void OnClickEditNum(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked element to its row, selects that row and opens the quantity edit
            // for its product.
            if(ItemsControl.ContainerFromElement(lvBonusSwitchPro, e.OriginalSource as DependencyObject) is ListBoxItem item)
            {
                item.IsSelected = true;
                if (item.DataContext is BonusSwitchPro pro) EditNeedNum(pro);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Acts as a toggle: a checked product is unchecked and keeps its quantity, while an
        /// unchecked one is checked only after a valid quantity is entered.
        /// </summary>
        private void EditNeedNum(BonusSwitchPro pro)
        {
            if(pro.isCheck)
            {
                pro.isCheck = false;
                lvBonusSwitchPro.Items.Refresh();
            }
            else
            {
                var dialog = new InputDialog.InputPriceDialog(this)
                {
                    tvHint = { Text = "输入兑换商品数量:" + pro.name },
                    tvInput = { Text = pro.exchangeNum.Format() }
                };
                dialog.SetAction((s) =>
                {
                    // Returning false rejects the input. For example, "0" fails the first check,
                    // "1.5" fails the integer check and "2" is accepted.
                    float num = s.Trim(2);
                    if(num <= 0)
                    {
                        ToastWaring("数量错误,请重新输入");
                        return false;
                    }
                    else if((num % 1) > 0)
                    {
                        ToastWaring("数量错误,必须为整数");
                        return false;
                    }
                    pro.exchangeNum = num;
                    pro.isCheck = true;
                    // The products are changed in place, so the list is refreshed to redraw them.
                    lvBonusSwitchPro.Items.Refresh();
                    return true;
                });
                dialog.ShowDialog();
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl notifications go to this dialog's GrowlPanel while it is active and are
            // released when it loses activation.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
