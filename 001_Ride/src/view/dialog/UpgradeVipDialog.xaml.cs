/*
 * Upgrades a member to a paid membership tier. InitData queues a member lookup, keeps at most
 * three payment methods and registers hot keys. AfterInit loads the shop's upgrade types into a
 * popup list. The cashier picks a type (mouse, Up/Down, Enter) and a payment method, then edits
 * the price with the on-screen keypad or typed input. GoToUpgradeVip validates these and computes
 * a new expiry date. It then either posts the payment directly or, for "刷码支付", creates an order
 * and hands it to UpgradeVipMicroPayDialog. mIsPaying blocks repeat submits and makes closing ask
 * for confirmation while a payment is in progress.
 */
using HandyControl.Controls;
using HandyControl.Data;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Management.Instrumentation;
using System.Runtime.Remoting.Messaging;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace Ride.view.dialog
{
    /// <summary>
    /// UpgradeVipDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeVipDialog : BaseDialog, KeyboardEventListener
    {
        /// <summary>
        /// When true, the next "." typed into the price box replaces its content with "0.". Set on
        /// each focus change and cleared by the first accepted keystroke.
        /// </summary>
        protected bool mRestInput = true;
        protected bool mIsPaying;
        private Member mMember;
        protected List<PayItemModel> mListPayItem;
        protected List<PlusConfig> mListPlusConfig;
        /// <summary>
        /// The text box that keypad and typed characters go to. It is cast to TextBox on use, so
        /// only text boxes should be stored here.
        /// </summary>
        protected Control mCurTextBox;
        protected PayItemModel mCurPayItem;

        private UpgradeVipResult mRechargeOrderResult;

        private string VipNo;
        private string VipName;
        /// <summary>
        /// GradeId, VipName and CardType are filled together from the chosen PlusConfig. CardType
        /// gets a "_card" suffix so it matches the cases in GoToUpgradeVip.
        /// </summary>
        private string GradeId;
        private string CardType;
        bool IsClosing = false;
        int timeCount = 3;

        public UpgradeVipDialog(string no, System.Windows.Window owner = null) : base(owner)
        {
            VipNo = no;
            InitializeComponent();
        }

        protected override void InitData()
        {
            enableHotKeyFuse = false;
            mListPlusConfig = new List<PlusConfig>();

            string memberNo = VipNo;
            // An empty number warns and closes the dialog.
            if (string.IsNullOrEmpty(memberNo))
            {
                ToastWaring("会员卡号不能为空");
                Close();
            }
            LoadMember(memberNo);

            mListPayItem = new List<PayItemModel>(BsDataProvider.GetPayItemList());
            // Keeps the first three payment methods. For example, five items become RemoveRange(3,
            // 2), leaving indexes 0 to 2.
            if (mListPayItem.Count > 3)
            {
                mListPayItem.RemoveRange(3, mListPayItem.Count - 3);
            }

            Map<Key, Action> map = new Map<Key, Action>();
            foreach (PayItemModel item in mListPayItem)
            {
                // A new foreach variable is captured on each pass, so each hot key selects its own
                // payment item.
                map.Put(item.HotKey, () => SelectPayItem(item), KeyAlreadyExistAction.REPLACE);
            }
            map.Put(Key.Escape, () => Close(), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, () => OnEnter(), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, () => Up(), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, () => Down(), KeyAlreadyExistAction.REPLACE);
            map.Put(PayShotCut.Get().SelectSaleStaff, () => SelectVipTyle(), KeyAlreadyExistAction.REPLACE);

            // WPF reports F10 as Key.System, so when the select-type key is F10 it is also bound
            // under Key.System to be recognised.
            if (PayShotCut.Get().SelectSaleStaff == Key.F10)
            {
                map.Put(Key.System, () => SelectVipTyle(), KeyAlreadyExistAction.REPLACE);
            }
            HotKeyManager.Get().Register(this, map);

            // The first payment method starts selected, and typing starts in the price box.
            SelectPayItem(mListPayItem[0]);
            tbPrice.Focus();
            mCurTextBox = tbPrice;
        }

        private void LoadMember(string vipNo)
        {
            TaskManager.Get().Enqueue(new QueryMemberTask(vipNo), (TaskResult<Member> result) =>
            {
                // The callback can arrive after the dialog closed, and is then ignored. A failed
                // lookup shows the error and closes.
                if (isClosed) return;
                if (result.IsSucceed)
                {
                    Apply(result.Data);
                }
                else
                {
                    ToastWaring(result.ErrMsg);
                    Close();
                }
            });
        }

        private void Apply(Member member)
        {
            if (member == null) return;
            // The returned member must carry the requested vip_no. A mismatch warns and closes the
            // dialog.
            if (!member.vip_no.Equals(VipNo))
            {
                ToastWaring("未找到该会员");
                Close();
            }
            mMember = member;
            RefreshUI();
        }

        public void Up()
        {
            // Acts only while the type popup is open. At index 0, or with nothing selected (-1),
            // the selection does not move.
            if (!Pop.IsOpen) return;
            int index = ListPlusConfig.SelectedIndex;
            if (!(index > 0)) return;
            index--;
            ListPlusConfig.SelectedIndex = index;

        }

        private void Down()
        {
            if (!Pop.IsOpen) return;
            if (!ListPlusConfig.HasItems) return;
            int index = ListPlusConfig.SelectedIndex;
            int len = ListPlusConfig.Items.Count;
            // Stops at the last item. With 3 items, index 2 stays put, and index -1 moves to 0.
            if (index >= len - 1) return;

            if (index < len)
                index++;
            ListPlusConfig.SelectedIndex = index;

        }

        private void RefreshUI()
        {
            Member u = mMember;

            string cNo = "";
            string cName = "";
            string cTel = "";
            string cWallet = "";
            string cBonus = "";
            string cExprie = "";

            if (u != null)
            {
                cNo = u.getCardNo();
                cName = u.name;
                cTel = Utils.GetMaskTel(u.tel);
                cWallet = DecimalUtils.Format(u.wallet);
                cBonus = DecimalUtils.Format(u.bonus);
                cExprie = u.plus_expire_time;
            }

            fieldNo.FieldValue = cNo;
            fieldName.FieldValue = cName;
            fieldTel.FieldValue = cTel;
            fieldWallet.FieldValue = cWallet;
            fieldBonus.FieldValue = cBonus;

            // The expiry field is only ever made visible here, when the member has a plus expiry
            // time. Nothing hides it again.
            if (!cExprie.IsEmpty())
            {
                fieldExprieTime.Visibility = Visibility.Visible;
                fieldExprieTime.FieldValue = cExprie;
            }
        }

        public override void InitView()
        {
            ListPayItem.ItemsSource = mListPayItem;
            ListPayItem.Items.Refresh();
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");

            tbPrice.PreviewGotKeyboardFocus += OnGetFocus;
            tbRemark.PreviewGotKeyboardFocus += OnGetFocus;

            tbSelectType.Text = "请选择升级的类型(" + PayShotCut.Get().SelectSaleStaff.ToString() + ")";

            ListPayItem.PreviewMouseLeftButtonDown += (object o, MouseButtonEventArgs e) =>
            {
                // ContainerFromElement maps the clicked element to its ListBoxItem. A click
                // outside any item gives null and is ignored.
                ListBoxItem li = ItemsControl.ContainerFromElement(ListPayItem, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (li == null) return;

                PayItemModel item = li.DataContext as PayItemModel;
                if (item != null)
                {
                    SelectPayItem(item);
                }
                // Marking the press handled stops the ListBox's own selection. The Selected flags
                // set by SelectPayItem drive the highlight instead.
                e.Handled = true;
            };


            ListPlusConfig.PreviewMouseLeftButtonUp += (object o, MouseButtonEventArgs e) =>
            {
                ListBoxItem li = ItemsControl.ContainerFromElement(ListPlusConfig, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (li == null) return;

                PlusConfig item = li.DataContext as PlusConfig;
                if (item != null)
                {
                    // Clearing IsSelected lets the same item be clicked again later. The chosen
                    // type's name goes into tbSelectType and its price into tbPrice.
                    li.IsSelected = false;
                    tbSelectType.Text = item.GetVipNameAndCardType;
                    tbPrice.Text = item.price;
                    VipName = item.vip_name;
                    GradeId = item.grade_id;
                    // For example, a card_type of "month" becomes "month_card", which
                    // GoToUpgradeVip maps to 30 days.
                    CardType = item.card_type+"_card";
                    Pop.IsOpen = false;
                }
                e.Handled = true;
            };

            ViewOnClick.OnClickDown(tvClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(tbSelectType, (object sender, MouseButtonEventArgs e) =>
            {
                SelectVipTyle();
                e.Handled = true;
            });

        }

        private void SelectVipTyle()
        {
            if (Pop.IsOpen)
            {
                Pop.IsOpen = false;
            }
            else
            {
                // With no types loaded (before AfterInit's request returns, or when it fails), the
                // popup stays closed and a warning is shown.
                if (mListPlusConfig.Count == 0)
                {
                    ToastWaring("尚未设置会员升级类型");
                }
                else
                {
                    Pop.IsOpen = true;
                    // Opening the popup preselects the first type, so Up, Down and Enter work at
                    // once.
                    ListPlusConfig.SelectedIndex = 0;

                }
            }
        }

        protected override void AfterInit()
        {
            string shopId = ShopConfigUtils.Get().GetShop().id;
            ParamsMap param = Map("shopId", shopId);
            HttpRequester.Post<GetPlusConfigResult>(ApiClient.GET_PLUSCONFIG, param,
            (GetPlusConfigResult data) =>
            {
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    // On success the list from the server replaces the empty one created in
                    // InitData and is bound to the popup list.
                    mListPlusConfig = data.result;
                    ListPlusConfig.ItemsSource = mListPlusConfig;
                }
                else
                {
                    ToastWaring(data.getErrMsg());

                }
            }, null);

            tbSelectType.PreviewKeyDown += (object sender, System.Windows.Input.KeyEventArgs args) =>
            {
                // Keys pressed while tbSelectType has focus are passed to the hot key map
                // registered in InitData.
                HotKeyManager.Get().Handle(this, args, enableHotKeyFuse);
            };


        }

        private void OnEnter()
        {
            // Enter has two roles. With the popup open it confirms the highlighted type, copying
            // the same fields as the mouse-up handler. Otherwise it submits the upgrade.
            if (Pop.IsOpen)
            {

                Object o = ListPlusConfig.SelectedItem;
                PlusConfig item = o as PlusConfig;
                if (item == null) return;
                tbSelectType.Text = item.GetVipNameAndCardType;
                tbPrice.Text = item.price;
                VipName = item.vip_name;
                GradeId = item.grade_id;
                CardType = item.card_type + "_card";
                Pop.IsOpen = false;
            }
            else
            {
                OnSubmit();
            }
        }

        private void OnSubmit()
        {
            GoToUpgradeVip();
        }

        private void GoToUpgradeVip() {

           

            // Checks run in order: member loaded, payment method chosen, upgrade type chosen, no
            // payment in progress, price not negative. The first failure stops the submit.
            if (mMember == null) return;
            Member member = mMember;
            if (mCurPayItem == null)
            {
                ToastWaring("未选择支付方式");
                return;
            }

            if (VipName.IsEmpty())
            {
                ToastWaring("未选择升级的类型");
                return;
            }

            if (mIsPaying)
            {
                ToastWaring("正在支付，请稍后");
                return;
            }

            decimal payPrice = new decimal(DecimalUtils.Trim(tbPrice.Text, 2));
            if (payPrice < 0)
            {
                ToastWaring("错误的金额");
                return;
            }

            int days = 0;

            // Maps the card type to the number of days added. An unrecognised type gives 0, so the
            // expiry equals the start time.
            switch (CardType)
            {
                case "week_card":
                    days = 7;
                    break;
                case "month_card":
                    days = 30;
                    break;
                case "season_card":
                    days = 90;
                    break;
                case "year_card":
                    days = 365;
                    break;
                case "forever_card":
                    days = 36500;
                    break;
                default:
                    days = 0;
                    break;
            }


            DateTime startTime = DateTime.Now;
            // A still-valid membership is extended from its current expiry rather than from now.
            // For example, expiry 10 days ahead plus a month_card gives now + 40 days. An expired
            // or absent one starts from now. ParseExact throws if the stored time is not in
            // "yyyy-MM-dd HH:mm:ss" form.
            if (StringExtensions.NotEmpty(member.plus_expire_time))
            {
                DateTime expire = DateTime.ParseExact(member.plus_expire_time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (!(expire.CompareTo(startTime) < 0)) startTime = expire;
            }
            DateTime expireTime = startTime.AddDays(days);

            // Set before either request is sent, and reset in the response callbacks or when the
            // micro-pay dialog closes.
            mIsPaying = true;
            string remarkText = tbRemark.Text;
            string cardNo = member.getCardNo();
            string shopId = ShopConfigUtils.Get().GetShop().id;//门店id
            string price = payPrice.ToString("F");
            

            ParamsMap p = Map("vip_no", cardNo);
            p.Put("price", price);
            p.Put("card_type", CardType);
            p.Put("nick_name", VipName);
            p.Put("grade_id", GradeId);
            p.Put("channel", "3");
            p.Put("shopId", shopId);
            p.Put("remark", remarkText);
            p.Put("payType", mCurPayItem.Name); //支付方式
            // Only the date part of the computed expiry is sent.
            p.Put("expire_time", expireTime.ToString("yyyy-MM-dd"));


            // Every payment method other than "刷码支付" is settled with a single post. "刷码支付" first
            // creates an order and then collects the payment in a separate dialog.
            if(!mCurPayItem.Name.Equals("刷码支付"))
            {
                HttpRequester.Post<GetUpgradeVipReSult>(ApiClient.CASE_AND_BINK_PAY_FOR_PLUSVIP, p,
                (GetUpgradeVipReSult data) =>
                {
                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        mIsPaying = false;
                        ToastSuccess("操作成功");
                        Close();

                    }
                    else
                    {
                        mIsPaying = false;
                        ToastWaring(data.getErrMsg());
                    }
                }, null);
            }
            else
            {
                HttpRequester.Post<GetUpgradeVipNo>(ApiClient.PLUS_VIP_BUY_ORDER, p,
                (GetUpgradeVipNo data) =>
                {
                    if (isClosed) return;
                    if (data.IsSucceed())
                    {
                        string orderNo = data.result;
                        UpgradeVipMicroPayDialog microPayDialog = new UpgradeVipMicroPayDialog(orderNo, payPrice, cardNo, remarkText,this);
                        // Closing the payment dialog, for any reason, clears mIsPaying so this
                        // dialog can submit again or close without confirmation.
                        microPayDialog.Closed += (object sender, EventArgs args) => {
                            mIsPaying = false;
                        };
                        microPayDialog.SetListener((UpgradeVipResult result) => {
                            string message = result.getErrMsg();
                            // Only the "支付成功" message completes the upgrade. It reloads the member
                            // and closes this dialog. Other results leave it open.
                            if(message.Equals("支付成功"))
                            {
                                mIsPaying = false;
                                ToastSuccess("操作成功");
                                LoadMember(cardNo);
                                Close(); 
                            }
                        });
                        // ShowDialog blocks here until the payment dialog closes.
                        microPayDialog.ShowDialog();
                    }
                    else
                    {
                        mIsPaying = false;
                        ToastWaring(data.getErrMsg());
                        LogHelper.Error("升级会员创建订单失败:" + data.getErrMsg());
                    }
                }, null);
            }

        }



        private void DelayClose()
        {
            // Same countdown as the activation dialog. Starting from timeCount 3, tvClose shows 2,
            // then 1, and the third tick closes the dialog.
            PostDelay(() => {
                if (isClosed)
                {
                    return;
                }
                timeCount--;
                if (timeCount <= 0)
                {
                    IsClosing = false;
                    Close();
                    return;
                }
                tvClose.Text = timeCount.ToString() + "秒后关闭";
                DelayClose();
            }, 1000);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // While a payment is in progress the close is cancelled, and a confirmation is shown
            // 100 ms later. Confirming clears mIsPaying, so the repeated Close passes this check.
            if (!mIsPaying) return;
            e.Cancel = true;
            PostDelay(() => {

                this.AlertDialog("顾客可能正在支付，是否关闭窗口?", () => {
                    mIsPaying = false;
                    Close();
                }, null);

            }, 100);
        }

        protected void SelectPayItem(PayItemModel payItem)
        {
            // All flags are cleared first so only one payment method is marked. The Refresh makes
            // the list re-read the Selected flags.
            mListPayItem.ForEach(p => p.Selected = false);
            payItem.Selected = true;
            mCurPayItem = payItem;
            ListPayItem.Items.Refresh();
        }

        private void OnGetFocus(object sender, RoutedEventArgs e)
        {
            Control mControl = sender as Control;
            if (mControl != null)
            {
                // The focused box becomes the keypad target, and the "0." reset rule is re-armed
                // for it.
                mCurTextBox = mControl;
                mRestInput = true;
            }
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Typed characters are routed through the same Append rules as the on-screen keypad.
            Append(e.Text);
        }

        private void Append(string input)
        {
            // Accepts exactly one character. Empty or multi-character input and a missing target
            // are ignored.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            if (mCurTextBox == null) return;
            System.Windows.Controls.TextBox field = (System.Windows.Controls.TextBox)mCurTextBox;
            string old = field.Text;
            int len = old.Length;
            bool isNumWithPoint = (input.Equals("."));//正在输入的值是否是小数点开头的
            bool isFieldPrice = field == tbPrice;//是否金额的输入框

            // The first "." after focus in the price box replaces whatever was there with "0." and
            // puts the caret at the end.
            if (mRestInput && isFieldPrice && isNumWithPoint)
            {
                field.Text = "0.";
                field.ScrollToEnd();
                field.SelectionStart = field.Text.Length;
                mRestInput = false;
                return;
            }

            if (isFieldPrice)
            {
                bool isContainsPoint = old.Contains(".");
                // The price is limited to two decimals. For "12.3", pointIndex 2 and length 4 give
                // 2, so "4" is accepted. For "12.34" the difference is 3, so further digits are
                // refused. A second "." is always refused.
                if (isContainsPoint)
                {
                    //输入进来的值可能只是文本，而不是小数点开头的数字
                    if (isNumWithPoint) return; //小数点金额，不能输入第二个开头的小数点
                    int pointIndex = old.IndexOf(".");
                    if (len - pointIndex > 2) return;//最大输入两位数
                }
                else
                {
                    // A leading "." in an empty price box becomes "0.". In other boxes the dot is
                    // appended as typed.
                    if (isNumWithPoint && len == 0)
                    {
                        field.Text = "0.";
                        return;
                    }
                }
            }

            string num = old + input;
            mRestInput = false;
            field.Text = num;
            field.ScrollToEnd();
            field.SelectionStart = field.Text.Length;
        }


        public void OnClickDot()
        {
            Append(".");
        }

        public void OnClickBackspace()
        {
            // Backspace is handed to Ride.util.Keyboard.Press as a Back key instead of editing the
            // text here.
            Ride.util.Keyboard.Press(Key.Back);
        }

        /// <summary>
        /// This is the keypad's "清空(F11)" button set in InitView. It empties whichever box is the
        /// current target.
        /// </summary>
        public void OnClickFunctionButton()
        {
            if (mCurTextBox == null) return;
            System.Windows.Controls.TextBox field = (System.Windows.Controls.TextBox)mCurTextBox;
            field.Clear();
        }

        public void OnClickConfirm()
        {
            // The keypad confirm uses the same submit path as Enter when the type popup is closed.
            OnSubmit();
        }
    }
}
