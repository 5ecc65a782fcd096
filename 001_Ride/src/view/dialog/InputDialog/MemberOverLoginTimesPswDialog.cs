/*
 * Password gate for members over their daily login limit. AfterInit checks the entry against the
 * matching password from ShopConfigUtils. A match runs acOK and InputNumDialog then closes the
 * dialog. A mismatch shows a warning, clears the box and stays open.
 */
using Ride.module.shop;

namespace Ride.view.dialog.InputDialog
{
    public class MemberOverLoginTimesPswDialog : InputNumDialog
    {
        public MemberOverLoginTimesPswDialog(System.Action action, System.Windows.Window owner) : base(owner)
        {
            acOK = action;
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            SetPswType();
            tvHint.Text = "超出会员当天登录限制最高次数,请输入密码后继续操作";
            SetAction(psw => {
                string s = ShopConfigUtils.Get().GetOverMemberLoginTimesPsw();
                if (psw.Equals(s))
                {
                    acOK?.Invoke();
                    return true;
                }
                else {
                    ToastWaring("密码错误", 2);
                    tvInput.Clear();
                    return false;
                }
            });
        }
        public System.Action acOK;
    }
}
