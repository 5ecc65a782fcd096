/*
 * URL dialog: on confirm it passes the entered text to the SetAction callback and closes. The
 * constructor turns the hotkey fuse off.
 */
using System;

namespace Ride.view.dialog.InputDialog
{
    public class InputUrlDialog : BaseKeyboardInputDialog
    {
        private Action<string> mAction;
        public InputUrlDialog(System.Windows.Window owner = null) : base("", owner)
        {
            enableHotKeyFuse = false;
        }

        public void SetAction(Action<string> action)
        {
            mAction = action;
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "请输入网址";
            tvHint.Text = "";
        }

        public override void OnClickConfirm()
        {
            mAction(tvInput.Text);
            Close();
        }
    }
}
