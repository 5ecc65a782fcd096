/*
 * Lets another staff member lend a permission named AuthName to the logged-in user. Their staff
 * number and password come from the physical keyboard or from the on-screen keypad, which calls
 * back into this class. mCurTextBox receives all input, and mRestInput makes the next character
 * replace its whole text. Confirming posts the credentials to GET_STAFF_AUTH. On success the
 * returned param goes to the callback set by SetListener, the event is reported and the dialog
 * closes. Toasts are drawn in this dialog's panel while it is active.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HandyControl.Controls;
using HandyControl.Data;
using Ride.module.hotkey;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.Resources;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using Ride.view.window;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;

namespace Ride.view.dialog
{
    /// <summary>
    /// ApplyForRightDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ApplyForRightDialog : BaseDialog, KeyboardMoreFunctionListener
    {
        public string AuthName;
        public Action<string> _Action;
        public TextBox mCurTextBox;
        public List<TextBox> mListTextBox;
        /// <summary>
        /// When true, the next appended character replaces the current box's text instead of
        /// extending it.
        /// </summary>
        public bool mRestInput = true;
        protected SolidColorBrush BrushUnselect = new SolidColorBrush {Color = Colors.LightGray};
        protected SolidColorBrush BrushSelect = new SolidColorBrush {Color = Color.FromRgb(80, 187, 123)};

        public ApplyForRightDialog(Window owner,string authName) : base(owner)
        {
            AuthName = authName;
            InitializeComponent();
        }

        protected override void InitData()
        {
            // The order here sets the Up/Down cycle and which box is selected first.
            mListTextBox = new List<TextBox>
            {
                tbStaffId,
                tbStaffPsw
            };

            SetPswType();

            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFristFnText("退格");
            crlKeyboard.SetSecondFnText("清空");
            crlKeyboard.SetTirdlyFnText("关闭");
            // The lower-left keypad key shows "00"; OnClickLeftLowerFn appends two zeros.
            crlKeyboard.SetLeftLowerFnTextAndFontSize("00", 30);
            foreach (var editText in mListTextBox)
            {
                editText.MouseLeftButtonDown += (sender, args) =>
                {
                    SelectInputBox((TextBox) sender);
                    args.Handled = true;
                };
            }

            tbProName.Text = "申请权限(" + AuthName + ")";
            ViewOnClick.OnClickDown(Back, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            SelectInputBox(mListTextBox[0]);
        }

        public void SetPswType()
        {
            // Clears the placeholder on the password box, then applies the password display
            // through ViewUtils.
            tbStaffPsw.SetValue(InfoElement.PlaceholderProperty, "");
            ViewUtils.SetPasswordType(tbStaffPsw);
        }

        /// <summary>
        /// Greys every box border, highlights the chosen box in green and sets mRestInput. For
        /// example, selecting a box holding "123" and typing "4" leaves "4".
        /// </summary>
        protected void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            foreach (var editText in mListTextBox)
            {
                editText.BorderBrush = BrushUnselect;
            }

            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }

        /// <summary>
        /// Wraps around the list. If mCurTextBox is not in the list, IndexOf gives -1, so the index
        /// becomes -2 and wraps to the last box. Down, from -1, goes to the first box.
        /// </summary>
        private void Up()
        {
            int count = mListTextBox.Count;
            if (count == 0)
                return;
            int index = mListTextBox.IndexOf(mCurTextBox);
            index--;
            if (index < 0)
            {
                index = count - 1;
            }

            SelectInputBox(mListTextBox[index]);
        }

        protected void Down()
        {
            int count = mListTextBox.Count;
            if (count == 0)
                return;
            int index = mListTextBox.IndexOf(mCurTextBox);
            index++;
            if (index > count - 1)
            {
                index = 0;
            }

            SelectInputBox(mListTextBox[index]);
        }

        /// <summary>
        /// Removes the last character of the current box and leaves an empty box unchanged. It does
        /// not touch mRestInput.
        /// </summary>
        private void BackSpace()
        {
            if (mCurTextBox == null)
                return;
            var text = mCurTextBox.Text;
            var length = text.Length;
            if (length > 0)
                mCurTextBox.Text = text.Substring(0, (length - 1));
        }

        /// <summary>
        /// Enter while the staff number box is selected only moves to the password box. After that
        /// it checks, in order, that the permission exists, that neither field is empty, that the
        /// shop has the staff member, and that this is not the logged-in staff. Most failures set
        /// mRestInput, so the next key replaces the current box. A successful reply with a null
        /// result means that staff member lacks the permission. A failed reply shows the server
        /// message, or nothing.
        /// </summary>
        public void GetStaffAuth()
        {
            if (mCurTextBox == tbStaffId)
            {
                SelectInputBox(tbStaffPsw);
                return;
            }

            Auth auth = AuthManager.Get().getAuthByName(AuthName);
            if (auth == null)
            {
                ToastWaring("没有名为" + AuthName + "的权限", 2);
                return;
            }

            var staffNo = tbStaffId.Text;
            var pwd = tbStaffPsw.Text;

            if (staffNo.IsEmpty() || pwd.IsEmpty())
            {
                ToastWaring("员工编号或员工密码不能为空", 2);
                mRestInput = true;
                return;
            }

            var localStaffNo = LoginWindow.staffid;
            var staffModel = ShopConfigUtils.Get().GetStaffByNo(staffNo);
            if (staffModel == null)
            {
                ToastWaring("该门店没有员工编号为" + staffNo + "的员工", 2);
                mRestInput = true;
                return;
            }

            if (localStaffNo.Equals(staffNo))
            {
                ToastWaring("员工编号不能与登录员工编号相同", 2);
                mRestInput = true;
                return;
            }

            ParamsMap paramsMap = new ParamsMap();
            paramsMap.Put("staffId", staffModel.id);
            paramsMap.Put("pwd", pwd);
            paramsMap.Put("module_no",auth.no);
            HttpRequester.Post<GetAuthResult>(ApiClient.GET_STAFF_AUTH, paramsMap, data =>
            {
                if (data.IsSucceed())
                {
                    if (data.result!=null)
                    {
                        _Action?.Invoke(data.result?.param);
                        Reporter.Get().ApplyForOtherStaff("员工：" + localStaffNo + "，向员工" + staffNo+ "申请了" + AuthName + "的权限");
                        Close();
                        return;
                    }

                    ToastWaring("员工编号"+ staffNo+ "没有" + AuthName + "的权限", 2);
                    return;
                }

                ToastWaring(data.getErrMsg() ?? "", 2);
            }, null);
        }

        public void SetListener(Action<string> action)
        {
            _Action = action;
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        public void OnClickDot()
        {
            Append(".");
        }

        /// <summary>
        /// Appends in two calls because Append drops strings longer than one character. With
        /// mRestInput set, the first "0" replaces the text and the second extends it, giving "00".
        /// </summary>
        public void OnClickLeftLowerFn()
        {
            Append("0");
            Append("0");
        }

        public void OnClickFristFunctionButton()
        {
            BackSpace();
        }

        public void OnClickSecondFunctionButton()
        {
            mCurTextBox?.Clear();
        }

        public void OnClicktTirdlyFunctionButton()
        {
            Close();
        }

        public void OnClickConfirm()
        {
            GetStaffAuth();
        }

        /// <summary>
        /// The base call records the input time in BaseDialog. Text is then appended, and
        /// multi-character compositions are dropped by Append.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            Append(e.Text);
        }

        /// <summary>
        /// Accepts exactly one character and needs a selected box. It either replaces or extends
        /// the box's text, depending on mRestInput.
        /// </summary>
        private void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1)
                return;
            var editText = mCurTextBox;
            if (editText == null)
                return;
            var text = editText.Text;

            if (mRestInput)
            {
                editText.Text = input;
                mRestInput = false;
            }
            else
                editText.Text = text + input;
        }
        
         /// <summary>
         /// Routes Growl toasts into this dialog's panel while it is active and releases the panel
         /// on deactivation.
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
    }
}
