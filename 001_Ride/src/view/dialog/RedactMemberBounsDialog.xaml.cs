/*
 * Lets the operator add or subtract bonus points for a member with a remark. The dialog shows the
 * member's details and two input boxes, amount and remark, which are fed by the on-screen keypad,
 * typed text and hotkeys. All input goes through Append: the remark box takes any single
 * character, while the amount box accepts only a leading minus, digits and at most two decimals.
 * On confirm it rejects a deduction larger than the current balance and posts the signed amount to
 * the bonus-edit endpoint. When the server accepts, it updates the in-memory balance, prints a
 * slip and closes. Growl notifications are tied to this dialog's panel while it is active.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ride.hardware.printer;
using Ride.module.member.model;
using Ride.module.hotkey;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.control.keyboard;
using HandyControl.Controls;
using TextBox = HandyControl.Controls.TextBox;

namespace Ride.view.dialog
{
    public partial class RedactMemberBounsDialog : BaseDialog , KeyboardEventListener
    {
        //--------------------公共属性
        //会员信息
        public Member _mMember;
        //--------------------公共属性
        //当前选中的文本框
        public TextBox mCurTextBox;
        //文本框列表
        public List<TextBox> mListTextBox;

        //--------------------保护属性
        protected SolidColorBrush BrushUnselect = new SolidColorBrush { Color = Colors.LightGray };
        /// <summary>
        /// Border colour of the selected box; every other box in mListTextBox gets BrushUnselect.
        /// </summary>
        protected SolidColorBrush BrushSelect = new SolidColorBrush { Color = Color.FromRgb(80, 187, 123) };

        //--------------------构造函数
        public RedactMemberBounsDialog(Member member, System.Windows.Window owner = null) : base(owner)
        {
            _mMember = member;
            InitializeComponent();
        }


        //--------------------重写和继承
        protected override void InitData()
        {
            //待操作文本框列表
            mListTextBox = new List<TextBox> { tvPrice, tvRemark };
            //禁用快捷按键
            enableHotKeyFuse = false;
            //快捷键
            var listHotKey = new Map<Key, System.Action>();
            listHotKey.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            listHotKey.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            listHotKey.Put(Key.Return, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            listHotKey.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            // F11 enters a minus sign, which is how a deduction is typed from the keyboard.
            listHotKey.Put(Key.F11, OnClickFunctionButton, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, listHotKey);
        }

        public override void InitView()
        {
            // The amount box starts selected, so the first keypad input becomes the point amount.
            SelectInputBox(tvPrice);

            // Labels the keypad's function key with a minus, matching OnClickFunctionButton, which
            // appends "-".
            crlKeyboard.SetFnText("-");
            crlKeyboard.SetListener(this);

            ViewOnClick.OnClickDown(Back, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(gPriceInfo, (sender, args) =>
            {
                SelectInputBox(tvPrice);
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(gRemarkInfo, (sender, args) =>
            {
                SelectInputBox(tvRemark);
                args.Handled = true;
            });
            RefreshUI();
        }
        //--------------------刷新界面
        private void RefreshUI(bool isEmpty = false)
        {
            // With no member, every field is cleared instead of dereferencing null.
            if (isEmpty || _mMember == null)
            {
                tbMemberCardNo.Text = "";
                tbMemberName.Text = "";
                tbMemberGrade.Text = "";
                tbMemberTel.Text = "";
                tbMemberCashWallet.Text = "";
                tbMemberPresentWallet.Text = "";
                tbMemberBouns.Text = "";
            }else {
                tbMemberCardNo.Text = _mMember.getCardNo();
                tbMemberName.Text = _mMember.name;
                // The grade field shows the member's discount rate.
                tbMemberGrade.Text = _mMember.discount_rate.Format();
                tbMemberTel.Text = _mMember.tel;
                tbMemberCashWallet.Text = _mMember.cash_balance;
                tbMemberPresentWallet.Text = _mMember.present_wallet;
                tbMemberBouns.Text = _mMember.bonus.Format();
            }

        }

        //--------------------选择文本框
        //切换选中的文本框,切换显示效果
        protected void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            //所有的外边框重置为初始效果
            foreach (TextBox tempEddiText in mListTextBox)
            {
                tempEddiText.BorderBrush = BrushUnselect;
            }
            //指定的按钮，边框颜色换成选中效果
            et.BorderBrush = BrushSelect;
        }
        /// <summary>
        /// Up and Down both toggle between the two boxes, because there are only two.
        /// </summary>
        private void Up()
        {
            SelectInputBox(mCurTextBox == tvPrice ? tvRemark : tvPrice);
        }

        private void Down()
        {
            SelectInputBox(mCurTextBox == tvPrice ? tvRemark : tvPrice);
        }

        //--------------------输入
        public void OnClickNum(string num)
        {
            Append(num);
        }
        public void OnClickDot()
        {
            Append(".");
        }
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Physical typing goes through the same validation as keypad taps.
            Append(e.Text);
        }
        private void Append(string input)
        {
            // Only single characters are accepted, so each keystroke is validated on its own.
            if (String.IsNullOrEmpty(input)||input.Length>1) return;
            if (mCurTextBox == null) return;
            var output = mCurTextBox.Text;
            //备注栏输入
            if (mCurTextBox == tvRemark)
            {
                mCurTextBox.Text = output + input;
                return;
            }
            //判空
            if (input.Equals("-") && output.NotEmpty()) return;
            //------------↓↓↓ 当前位置在金额
            //计算已操作完的文本长度
            var len = output.Length;
            //输入的类型
            var isDot = input.Equals(".");
            var isFunc = input.Equals("-");
            //选中的金钱
            var isDecimal = output.Contains(".");

            // Anything other than a digit, dot or minus is ignored in the amount box.
            if (!isDot && !isFunc && !Regex.IsMatch(input, @"^\d+$")) return;

            if (isDecimal)
            {
                //类型都符合的情况下
                if (isDot) return;

                var index = output.IndexOf(".", System.StringComparison.Ordinal);
                // Allows at most two decimals. For "12.3", len 4 minus index 2 is 2, so "4" is
                // added to give "12.34". For "12.34", 5 minus 2 is 3, so further digits are
                // refused.
                if (len - index > 2) return;
            }
            else
            {
                //输入的类型是点【由于全选的情况下 直接点不会有显示 ，需要手动添加】
                if (isDot && output.IsEmpty()) input = "0.";
            }
            //以上判断条件均不满足则给当前输入框赋值
            mCurTextBox.Text = output + input;

        }
        //--------------------退格
        public void OnClickBackspace()
        {
            BackSpace();
        }
        private void BackSpace()
        {
            if (mCurTextBox == null) return;
            var output = mCurTextBox.Text;
            int count = output.Length;
            // An empty box is left alone, one character is cleared, and longer text loses its last
            // character.
            switch (count)
            {
                //没操作过
                case 0:
                    break;
                //操作了一次
                case 1:
                    mCurTextBox.Clear();
                    break;
                default:
                    mCurTextBox.Text = output.Substring(0, count - 1);
                    break;
            }
        }
        //--------------------FN
        public void OnClickFunctionButton()
        {
            //输入减号
            Append("-");
        }
        //--------------------确认
        public void OnClickConfirm()
        {
            // The amount is signed: "-20" deducts 20 points and "20" adds 20.
            string inputText = tvPrice.Text;
            if (inputText.IsEmpty()){
                ToastWaring("请输入需要加减的积分多少");
                return;
            }
            // Blocks a deduction below zero. For example, a balance of 15 with "-20" gives -5 and
            // is refused.
            if (_mMember.bonus + DecimalUtils.Trim(inputText) < 0)
            {
                ToastWaring("扣减积分不能小于会员剩余积分");
                return;
            }
            var map = Map();
            map.Put("num", inputText);
            map.Put("vip_no", _mMember.getCardNo());
            map.Put("remark", tvRemark.Text);
            // The post is asynchronous, so the callback first checks whether the dialog was closed
            // in the meantime.
            HttpRequester.Post<BaseResult>(ApiClient.BONUS_BONUS_EDIT, map, (data) =>
            {
                if (isClosed) return;

                if (data.IsSucceed())
                {
                    // The local balance changes only after the server accepts, and by the same
                    // amount that was sent; the slip is then printed from the updated member.
                    _mMember.bonus += DecimalUtils.Trim(inputText);
                    PrintManager.Get().MemberBounsAddAndSubtract(_mMember,tvRemark.Text, inputText);
                    Close();
                }else{
                    ToastWaring("操作失败：" + data.getErrMsg());
                }

            });

        }
        protected override void OnActivated(System.EventArgs e)
        {
            base.OnActivated(e);
            // Growl messages appear in this dialog's panel while it is active and are released
            // when it deactivates.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(System.EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
