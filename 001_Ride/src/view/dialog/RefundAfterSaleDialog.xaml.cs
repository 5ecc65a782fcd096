/*
 * Asks for the reason for an after-sale refund and passes it to the callback set with SetListion.
 * Enter, by hotkey or the confirm area, reads the text box, closes the dialog, then calls the
 * callback. Esc, the back control and the close area only close the dialog, and the callback is
 * not called on those paths.
 */
using HandyControl.Controls;
using Ride.module.hotkey;
using Ride.util;
using System;
using System.Windows;
using System.Windows.Input;
using TextBox = HandyControl.Controls.TextBox;

namespace Ride.view.dialog
{
    public partial class RefundAfterSaleDialog : BaseDialog
    {
        /**
         * 回调
         */

        public Action<string> okAction;
        /**
         * 退款理由
         */
        public string refundReason;

        public RefundAfterSaleDialog(System.Windows.Window owner) : base(owner)
        {
            InitializeComponent();
        }
        protected override void InitData()
        {
            var listHotKey = new Map<Key, System.Action>();
            listHotKey.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            listHotKey.Put(Key.Enter, OnEnter, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, listHotKey);
        }
        public override void InitView()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(gClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(gEnter, (sender, args) =>
            {
               OnEnter();
                args.Handled = true;
            });
            // The reason box gets focus so the operator can type straight away.
            tbRefundReason.Focus();
        }
        /**
         * 确定
         */
        void OnEnter()
        {
            refundReason = tbRefundReason.Text;
            Close();
            // The callback runs after Close and receives the text exactly as typed, even if it is
            // empty; SetListion must have been called first.
            okAction(refundReason);
        }

        /**
         * 回调
         */
        public void SetListion(Action<string> action)
        {
            okAction = action;
        }
    }
}
