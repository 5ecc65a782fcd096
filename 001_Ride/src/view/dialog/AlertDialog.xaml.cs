/*
 * Shows a reusable confirm/cancel prompt, set up through chained setters that each return the
 * dialog. SetClickListener stores both callbacks and wires the buttons. Enter and the confirm
 * button run the confirm callback and then close. Escape and the cancel button run the cancel
 * callback and close. Both confirm paths reject a press that comes too soon after the last text
 * input recorded by BaseDialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.window;

namespace Ride.view.dialog
{
    /// <summary>
    /// AlertDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AlertDialog : BaseDialog
    {
        /// <summary>
        /// Both callbacks may stay null; every call site uses ?.Invoke.
        /// </summary>
        private Action _confirmAction;
        private Action _cancelAction;

        public AlertDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Enter, () =>
            {
                // Enter is refused when a text input happened less than 400 timestamp units
                // earlier. For example, with the last input at 1000, Enter at 1300 gives 900 <
                // 1000 and shows the warning.
                long now = DateUtils.getTimeStamp();
                if ((now - 400) < mLastInputTimeStamp)
                {
                    ToastWaring("请勿操作过快", 2);
                    return;
                }

                _confirmAction?.Invoke();
                Close();
            }, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        /// <summary>
        /// Closes before running the cancel callback, whereas the cancel button runs the callback
        /// first.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            Close();
            _cancelAction?.Invoke();
            return true;
        }

        public override void InitView()
        {
        }

        /// <summary>
        /// The buttons do nothing until this is called. The confirm button uses a 200-unit guard
        /// instead of the 400 used by Enter.
        /// </summary>
        public AlertDialog SetClickListener(Action confirmAction = null, Action cancelAction = null)
        {
            _confirmAction = confirmAction;
            _cancelAction = cancelAction;
            ViewOnClick.OnClickDown(btConfirm, (sender, e) =>
            {
                long now = DateUtils.getTimeStamp();
                if ((now - 200) < mLastInputTimeStamp)
                {
                    ToastWaring("请勿操作过快", 2);
                    return;
                }

                _confirmAction?.Invoke();
                Close();
                e.Handled = true;
            });

            ViewOnClick.OnClickDown(btCancel, (sender, e) =>
            {
                _cancelAction?.Invoke();
                Close();
                e.Handled = true;
            });
            return this;
        }

        public AlertDialog SetHint(string hint)
        {
            tvHint.Text = hint;
            return this;
        }
        /// <summary>
        /// Writes to the title block rather than the hint block.
        /// </summary>
        public AlertDialog SetHintV2(string hint)
        {
            tvTitle.Text = hint;
            return this;
        }
        public AlertDialog SetText(string confirm, string cancel = "取消")
        {
            tbSure.Text = confirm;
            tbEsc.Text = cancel;
            return this;
        }
    }
}
