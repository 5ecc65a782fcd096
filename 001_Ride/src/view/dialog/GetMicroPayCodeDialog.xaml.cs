/*
 * Collects a payment auth code typed into the window and hands it to a callback. Each piece of
 * text input is appended to mPayCode. Enter checks the buffer with IsPayAuthCode, then either
 * passes it to the callback set by SetLister and closes, or shows a warning and stays open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.util;

namespace Ride.view.dialog {
    /// <summary>
    /// 获取微信，支付宝，银联等聚合支付码的对话框
    /// </summary>
    public partial class GetMicroPayCodeDialog {
        private string mPayCode;
        private Action<string> mAction;

        public GetMicroPayCodeDialog(Window window) : base(window) {
            InitializeComponent();
        }

        protected override void InitData() {
            var map = new Map<Key, Action>();
            map.Put(Key.Enter, ()=> {
                if (mPayCode.IsPayAuthCode()) {
                    mAction?.Invoke(mPayCode);
                    Close();
                }
                else {
                    ToastWaring("付款码有误", 2);
                }
                // Cleared after every Enter so a rejected code does not prefix the next attempt.
                mPayCode = "";
            }, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);

            // 关闭窗口
            ViewOnClick.OnClickDown(tbClose, (sender, args) => {
                Close();
                args.Handled = true;
            });
        }

        public void SetLister(Action<string> action) {
            mAction = action;
        }

        protected override void OnTextInput(TextCompositionEventArgs e) {
            base.OnTextInput(e);
            // Appending to a null string treats it as empty, so the first input simply starts the
            // buffer.
            mPayCode += e.Text;
        }
    }
}
