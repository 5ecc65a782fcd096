/*
 * Covers the primary screen with a topmost, borderless window that closes only when the typed text
 * matches the password stored under "PSW". Keys come from three sources: physical typing through
 * OnTextInput, the Back and Return hotkeys, and the on-screen keypad listener. All of them edit
 * tvInput. The shop name and the logged-in staff member's name are shown for context.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ride.module.hotkey;
using Ride.module.shop;
using Ride.Resources;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.window;
using MenuItem = System.Windows.Controls.MenuItem;


namespace Ride.view.dialog
{
    /// <summary>
    /// 锁屏密码
    /// </summary>
    public partial class LockScreenDialog : BaseWindow, KeyboardEventListener
    {
        public string staffName;
        public string psw;

        public LockScreenDialog()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Falls back to an empty string when nothing is stored, so an empty input then unlocks
            // the screen.
            psw = LocalData.Get("PSW", "");
            string staffId = LoginWindow.staffid;
            var staff = ShopConfigUtils.Get().GetStaffByNo(staffId);
            // An unknown staff number leaves staffName null, so the name label stays blank.
            if(staff!=null)
            {
                staffName = staff.name;
            }

        }

        public override void InitView()
        {
            FullScreen();
            SetPswType();
            crlKeyboard.SetListener(this);
            tbShopName.Text = ShopConfigUtils.Get().GetShop().name??"";
            tbStaffName.Text = staffName;

            Map<Key, Action> map = new Map<Key, Action>();
            // REPLACE lets these bindings take over any existing handler for the same key while
            // this window is registered.
            map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, OnClickConfirm, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(this, map);
        }

        protected void FullScreen()
        {
            WindowState = WindowState.Maximized;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            Left = 0;
            Top = 0;
            // Sizing to the primary screen's dimensions at (0,0) keeps only that monitor covered.
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
        }


        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            Append(e.Text);
        }

        private void Append(string input)
        {
            // Accepts exactly one character per call, so multi-character text events and keypad
            // values are ignored.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            string buffer = tvInput.Text;
            string result = buffer + input;
            tvInput.Text = result;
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
            tvInput.Clear();
        }

        public void OnClickConfirm()
        {
            string input = tvInput.Text;
            // Compared exactly and case-sensitively; a match is the only way this method closes
            // the window.
            if (input.Equals(psw))
            {
                Close();
            }
            else
            {
                // A wrong entry clears the input so the next attempt starts empty, and the hint
                // turns red.
                tvInput.Clear();
                tbHintMessage.Text = "密码错误，请重新输入";
                tbHintMessage.Foreground =Brushes.Red;
            }
        }


        private void BackSpace()
        {
            string tempBuffer = tvInput.Text;
            int length = tempBuffer.Length;
            // Both branches remove the last character; an empty box is left as it is.
            if (length == 1)
            {
                tvInput.Text = tempBuffer.Substring(0, length - 1);
            }
            else if (length > 0)
            {
                tvInput.Text = tempBuffer.Substring(0, length - 1);
            }
        }
        public void SetPswType()
        {
            // Clears the placeholder before the box is switched to password display.
            tvInput.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "");
            ViewUtils.SetPasswordType(tvInput);
        }
    }
}
