/*
 * Guards an action behind the password from RefundOrderPsw. A match runs acOK and returns true;
 * otherwise an error toast shows, the box is cleared and false is returned.
 */
using Ride.module.shop;
using Ride.view.dialog;
using System;
using System.Windows;

namespace Ride.view.dialog.InputDialog
{
    /// <summary>
    /// 订单退款弹窗
    /// </summary>
    public class RefundOrderPswDialog : InputNumDialog
    {
        public Action acOK;

        public RefundOrderPswDialog(Action action, Window owner) : base(owner)
        {
            acOK = action;
        }
        protected override void AfterInit()
        {
            base.AfterInit();
            SetPswType();
            tvHint.Text = "请输入操作密码以继续";
            SetAction((string psw) =>
            {
                string checkPsw = ShopConfigUtils.Get().RefundOrderPsw();
                // The match is exact and case-sensitive, and acOK runs before the callback returns
                // true.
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
