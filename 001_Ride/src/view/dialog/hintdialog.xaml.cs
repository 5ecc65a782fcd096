/*
 * Dialog that shows a hint text and closes in one of two ways: if shortcut keys are enabled, by
 * Esc or the cancel button; otherwise, by a countdown that updates a hint each second and closes
 * the dialog when it reaches zero.
 */
using System.Windows;
using Ride.module.database.dbhelper;
using Ride.util;

namespace Ride.view.dialog
{
    public partial class HintDialog : BaseDialog
    {
        private bool isEnableShortcutKeys = true;//允许快捷键关闭
        /// <summary>
        /// Seconds left before the dialog closes itself.
        /// </summary>
        private int timeCount =180;
        public HintDialog(Window owner,bool isEnableShortcutKeys) : base(owner)
        {
            this.isEnableShortcutKeys = isEnableShortcutKeys;
            InitializeComponent();
        }

        protected override void InitData()
        {
        }

        /// <summary>
        /// Esc closes the dialog only when shortcut keys are enabled.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            if(isEnableShortcutKeys)
                Close();

            return true;
        }

        public override void InitView() 
        {
            if (isEnableShortcutKeys)
            {
                ViewOnClick.OnClickDown(btCancel, (_, e) =>
                {
                    Close();
                    e.Handled = true;
                });
            }
            else
            {
                SetCloseTime();
            }

        }

        /// <summary>
        /// Reschedules itself every 1000 ms; each tick decrements the count, and the chain stops
        /// once the dialog is closed or the count reaches zero.
        /// </summary>
        private void SetCloseTime() {
            PostDelay(() => {
                if (isClosed)
                {
                }
                else
                {
                    timeCount--;
                    if (timeCount <= 0)
                    {
                        Close();
                    }
                    else
                    {
                        tbCloseHint.Text = timeCount + "秒后关闭";
                        SetCloseTime();
                    }

                }

            }, 1000, true);
        }


        public HintDialog SetHint(string hint)
        {
            tvTitle.Text = hint;
            return this;
        }

    }
}
