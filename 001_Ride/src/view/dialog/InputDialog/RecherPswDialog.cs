/*
 * Guards an action behind the password from ShoppingCartRechargePsw. A match runs acOK and returns
 * true; any other entry shows an error, clears the box and returns false.
 */
using Ride.module.shop;
using Ride.view.dialog.InputDialog;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog.InputDialog
{
    public class RecherPswDialog : InputNumDialog
    {
        /// <summary>
        /// Public, so the caller can replace the action after construction.
        /// </summary>
        public Action acOK;

        public RecherPswDialog(Action action, Window owner ) : base( owner )
        {
            acOK = action;
        }
        protected override void AfterInit()
        {
            base.AfterInit();
            SetPswType();
            tvHint.Text = "请输入操作密码以继续";
            SetAction((string psw) => {
                string checkPsw = ShopConfigUtils.Get().ShoppingCartRechargePsw();
                // The comparison is an exact, case-sensitive string match, and acOK runs before
                // true is returned.
                if (psw.Equals(checkPsw))
                {
                    acOK?.Invoke();
                    return true;
                }
                else
                {
                    ToastWaring("密码错误");
                    tvInput.Clear();
                    return false;
                }
            });
        }
    }
}
