/*
 * Operator-password dialog. The expected value is today's date formatted as MMddyyyy by DateUtils,
 * worked out at each confirm. A match closes the dialog and then runs acOk; this order is the
 * reverse of the similar gates. A mismatch shows a warning and clears the box.
 */
using Ride.util;
using System;

namespace Ride.view.dialog.InputDialog
{
    public class InputOpPswDialog : InputNumDialog
    {
        public InputOpPswDialog(System.Action acOk, System.Windows.Window owner = null) : base(owner)
        {
            this.acOk = acOk;
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            SetPswType();
            tvHint.Text = ("请输入操作密码以继续");
            SetAction(psw => {
                string s = DateUtils.FormatDate(DateTime.Now, "MMddyyyy");
                if (psw.Equals(s))
                {
                    Close();
                    acOk?.Invoke();
                    return true;
                }
                else {
                    ToastWaring("密码错误", 2);
                    tvInput.Clear();
                    return false;
                }
            });
        }
        public System.Action acOk;
    }
}
