/*
 * Collects a refund code from the on-screen keypad, physical keys or typed text, then opens
 * SelectedRefundProDialog with that code, the refund remark and the payment type. Remark and
 * RefundPayType fall back to fixed defaults when null. The dialog registers itself as the keypad's
 * listener, so digit, backspace and function presses arrive through OnClickNum, OnClickBackspace
 * and OnClickFunctionButton. Growl messages are routed to GrowlPanel only while this window is
 * active.
 */
using System;
using System.Windows;
using System.Windows.Input;
using HandyControl.Controls;
using Ride.module.hotkey;
using Ride.Resources;
using Ride.util;
using Ride.view.control.keyboard;

namespace Ride.view.dialog
{
    /// <summary>
    /// Interaction logic for NewRefundDialog.xaml
    /// </summary>
    public partial class NewRefundDialog : BaseDialog, KeyboardEventListener
    {
        private string Remark;
        private String RefundPayType;

        public NewRefundDialog(string remark, string refundPayType, System.Windows.Window owner = null) : base(owner)
        {
            Remark = remark ?? "正常退货";
            RefundPayType = refundPayType ?? "现金退款";
            InitializeComponent();
        }

        protected override void InitData()
        {
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("B");
            enableHotKeyFuse = false;
            var keyActionMap = new Map<Key, Action>();
            keyActionMap.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.Back, OnClickBackspace, KeyAlreadyExistAction.REPLACE);
            keyActionMap.Put(Key.Return, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, keyActionMap);
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(tvClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        /// <summary>
        /// Accepts exactly one character other than "." and only while the text is shorter than 21
        /// characters, so this path fills at most 21; for example, "5" is appended, while "12" or
        /// "." is dropped.
        /// </summary>
        private void Append(string input)
        {
            if (!(!string.IsNullOrEmpty(input)
                && input.Length <= 1)
                || input.Equals("."))
                return;

            if (!(tbInput.Text.Length < 21)) return;
            tbInput.AppendText(input);
        }

        public void OnClickDot()
        {
        }

        /// <summary>
        /// Removes the last character; empty text is left unchanged.
        /// </summary>
        public void OnClickBackspace()
        {
            var content = tbInput.Text;
            var length = content.Length;
            if (length > 0) tbInput.Text = content.Substring(0, length - 1);
        }

        /// <summary>
        /// Appends "B" directly, without going through Append's single-character and length checks.
        /// </summary>
        public void OnClickFunctionButton()
        {
            tbInput.AppendText("B");
        }

        /// <summary>
        /// Empty input is ignored. ShowDialog blocks, so this dialog closes only after
        /// SelectedRefundProDialog returns.
        /// </summary>
        public void OnClickConfirm()
        {
            var content = tbInput.Text;

            if (content.IsEmpty()) return;

            new SelectedRefundProDialog(Remark,RefundPayType, content, this).ShowDialog();
            Close();
        }

        /// <summary>
        /// Typed text passes through the same Append filter as keypad digits.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            Append(e.Text);
        }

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
