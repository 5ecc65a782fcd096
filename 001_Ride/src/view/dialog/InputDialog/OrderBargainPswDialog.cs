/*
 * Bargaining password gate that checks the entry against the discount password from
 * ShopConfigUtils, the same source DiscountRequiresPsDialog uses. A match runs acOK and closes; a
 * mismatch shows a warning and clears the input.
 */
using Ride.module.shop;

namespace Ride.view.dialog.InputDialog
{
    //讨价还价
    public class OrderBargainPswDialog : InputNumDialog
    {
        public OrderBargainPswDialog(System.Action action, System.Windows.Window owner) : base(owner)
        {
            acOK = action;
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            SetPswType();
            tvHint.Text = "请输入操作密码以继续";
            SetAction(psw => {
                string s = ShopConfigUtils.Get().GetDiscountRequiresPassword();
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
