/*
 * Password gate for opening the cash box, checked against the cash-box password from
 * ShopConfigUtils. A match runs acOK and InputNumDialog then closes the dialog. A mismatch shows a
 * warning but, unlike the sibling gates, keeps the typed text.
 */
using Ride.module.shop;

namespace Ride.view.dialog.InputDialog
{
    public class OpenCashBoxDialog : InputNumDialog
    {
        public OpenCashBoxDialog(System.Action action, System.Windows.Window owner) : base(owner)
        {
            acOK = action;
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            SetPswType();
            tvHint.Text = "请输入操作密码后继续";
            SetAction(psw => {
                string s = ShopConfigUtils.Get().OpenCashBoxPsw();
                if (psw.Equals(s))
                {
                    acOK?.Invoke();
                    return true;
                }
                else {
                    ToastWaring("密码错误，请重新输入", 2);
                    return false;
                }
            });
        }
        public System.Action acOK;
    }
}
