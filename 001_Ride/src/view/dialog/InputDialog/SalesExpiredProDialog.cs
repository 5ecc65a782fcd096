/*
 * Guards an action behind the password string returned by IsAllowSalesExpiredPro. A match runs
 * acOK and returns true; a mismatch shows an error, clears the box and returns false.
 */
using Ride.module.shop;
using Ride.view.dialog.InputDialog;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog.InputDialog
{
    public class SalesExpiredProDialog : InputNumDialog
    {
        public Action acOK;

        public SalesExpiredProDialog(Action action, Window owner ) : base( owner )
        {
            acOK = action;
        }
        protected override void AfterInit()
        {
            base.AfterInit();
            SetPswType();
            tvHint.Text = "商品保质期异常,需输入密码授权";
            SetAction((string psw) =>
            {
                string checkPsw = ShopConfigUtils.Get().IsAllowSalesExpiredPro();
                // The match is exact and case-sensitive, and acOK runs before true is returned.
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
