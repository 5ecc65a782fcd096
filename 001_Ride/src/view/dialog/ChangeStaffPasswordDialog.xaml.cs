/*
 * Lets a staff member change their password through three password boxes driven by the keyboard or
 * the mouse. InitData fixes the order of the boxes, registers the hotkeys, hooks mouse clicks and
 * selects the first box. Typed characters reach the selected box through OnTextInput and Append,
 * and the first character after a selection replaces that box's contents. Enter or the confirm
 * button runs OnClickEnter, which checks the entries against the password stored locally under
 * "PSW" and posts the new password. On success it stores the new value locally and closes the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Ride.module.hotkey;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Path = System.IO.Path;

namespace Ride.view.dialog
{
    public partial class ChangeStaffPasswordDialog : BaseDialog
    {
        /// <summary>
        /// The box that receives typed characters and Backspace; only SelectInputBox sets it.
        /// </summary>
        public PasswordBox mCurPasswordBox;
        /// <summary>
        /// The order of this list sets both the Up/Down navigation order and the box selected on
        /// open.
        /// </summary>
        public List<PasswordBox> mListPasswordBox;

        protected System.Windows.Media.SolidColorBrush BrushUnselect =
            new System.Windows.Media.SolidColorBrush()
                { Color = System.Windows.Media.Colors.LightGray };

        protected System.Windows.Media.SolidColorBrush BrushSelect = new System.Windows.Media.SolidColorBrush()
            { Color = System.Windows.Media.Color.FromRgb(80, 187, 123) };

        /// <summary>
        /// When true, the next typed character replaces the selected box's whole contents instead
        /// of being appended; Append clears it after that character.
        /// </summary>
        public bool mRestInput;


        public ChangeStaffPasswordDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            enableHotKeyFuse = false;
            mListPasswordBox = new List<PasswordBox>
            {
                tbOriginalPassword,
                tbUpdatePassword,
                tbConfirmPassword,
            };

            // Enter runs the same validation as the confirm button, and Back deletes from the
            // selected box rather than from the focused control.
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Escape, Close);
            map.Put(Key.Enter, OnClickEnter);
            map.Put(Key.Up, Up);
            map.Put(Key.Down, Down);
            map.Put(Key.Back, BackSpace);

            HotKeyManager.Get().Register(this, map);

            // A single handler is shared by all boxes, so a click on any of them makes it the
            // current input target; the event is marked handled so it is not routed further.
            MouseButtonEventHandler ClickBt = (sender, args) =>
            {
                SelectInputBox((PasswordBox)sender);
                args.Handled = true;
            };

            foreach (var et in this.mListPasswordBox)
            {
                et.MouseLeftButtonDown += ClickBt;
            }


        
            btClose.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };
            btEter.Click += (sender, args) =>
            {
                OnClickEnter();
                args.Handled = true;
            };

            crlBack.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });


            // Open with the current-password box highlighted and ready to be overwritten.
            SelectInputBox(mListPasswordBox[0]);
        }

        /// <summary>
        /// Resets every border to grey and then paints only the chosen box green, so exactly one
        /// box looks selected.
        /// </summary>
        protected void SelectInputBox(PasswordBox et)
        {
            mCurPasswordBox = et;

            foreach (var textBox in mListPasswordBox)
            {
                textBox.BorderBrush = BrushUnselect;
            }

            et.BorderBrush = BrushSelect;
            this.mRestInput = true;
        }


        /// <summary>
        /// Moves the selection up and wraps around: with three boxes, index 0 becomes 2. If the
        /// current box is not in the list, IndexOf gives -1, which becomes -2 and then wraps to the
        /// last box.
        /// </summary>
        private void Up()
        {
            int size = this.mListPasswordBox.Count;
            if (size == 0)
            {
                return;
            }

            int currentIndex = mListPasswordBox.IndexOf(this.mCurPasswordBox);
            currentIndex--;
            if (currentIndex < 0)
            {
                currentIndex = size - 1;
            }

            SelectInputBox(this.mListPasswordBox[currentIndex]);
        }


        /// <summary>
        /// Moves the selection down and wraps around: index 2 becomes 0, and an unknown current box
        /// (-1) becomes index 0.
        /// </summary>
        protected void Down()
        {
            int size = this.mListPasswordBox.Count;
            if (size == 0)
            {
                return;
            }

            int currentIndex = mListPasswordBox.IndexOf(this.mCurPasswordBox);
            currentIndex++;
            if (currentIndex > size - 1)
            {
                currentIndex = 0;
            }

            SelectInputBox(this.mListPasswordBox[currentIndex]);
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure shows a warning and stops. A wrong
        /// current password clears only the first box, and a new password equal to the current one
        /// clears only the two new-password boxes.
        /// </summary>
        public void OnClickEnter()
        {
            var originalPassword = tbOriginalPassword.Password;
            if (originalPassword.IsEmpty())
            {
                this.ToastWaring("当前密码不能为空");
                return;
            }

            var curPassword = LocalData.Get("PSW", "");
            if (!curPassword.Equals(originalPassword))
            {
                this.ToastWaring("当前密码与员工密码不同，请重新输入");
                tbOriginalPassword.Clear();
                return;
            }

            var updatePassword = tbUpdatePassword.Password;
            if (updatePassword.IsEmpty())
            {
                this.ToastWaring("更新密码不能为空");
                return;
            }

            var confirmPassword = tbConfirmPassword.Password;
            if (confirmPassword.IsEmpty())
            {
                this.ToastWaring("确认密码不能为空");
                return;
            }

            if (!updatePassword.Equals(confirmPassword))
            {
                this.ToastWaring("更新密码与确认密码不同，请重新输入");
                return;
            }

            // The update and confirm values are already known to be equal here, so this also
            // compares the update value with the current password.
            if (originalPassword.Equals(confirmPassword))
            {
                this.ToastWaring("更新密码不能与当前密码相同，请重新输入");
                tbUpdatePassword.Clear();
                tbConfirmPassword.Clear();
                return;
            }

            HttpRequester.Post(ApiClient.UODATE_STAFF_PWD, Map("newPassWord", confirmPassword), (IsSucceedForModification data) =>
            {
                // The reply can arrive after the dialog has closed; in that case it is ignored.
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    // Updating the stored value means the next password change compares against
                    // the new password.
                    LocalData.Put("PSW", confirmPassword);
                    Toast.Success("修改成功");
                    Close();
                }
                else
                {
                    this.ToastError($"修改失败：{data.getErrMsg()}");
                }
            });
        }

        /// <summary>
        /// Removes the last character, so an empty box is left unchanged. It does not clear
        /// mRestInput, so after a selection the next typed character still replaces the contents.
        /// </summary>
        private void BackSpace()
        {
            if (mCurPasswordBox == null)
            {
                return;
            }

            
                string inputStr = mCurPasswordBox.Password;
                int length = inputStr.Length;
                if (length > 0) mCurPasswordBox.Password=inputStr.Substring(0, length - 1);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            Append(e.Text);
        }

        private void Append(string input)
        {
            // Only single characters are accepted; multi-character text compositions are ignored.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            var curPasswordBox = this.mCurPasswordBox;
            if (curPasswordBox == null)
            {
                return;
            }
            string inputStr = curPasswordBox.Password;
            // Example: a reselected box holds "12"; typing "5" gives "5", then typing "6" gives
            // "56".
            if (mRestInput)
            {
                curPasswordBox.Password = input;
                mRestInput = false;
            }
            else curPasswordBox.Password =inputStr + input;
        }
    }
}
