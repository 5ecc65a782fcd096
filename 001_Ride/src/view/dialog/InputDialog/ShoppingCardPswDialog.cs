/*
 * A masked password prompt whose confirm asks the function given to SetAction. True closes the
 * dialog; false keeps it open with a retry hint; with no function set, confirm just closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog.InputDialog
{
    public class ShoppingCardPswDialog : BaseKeyboardInputDialog
    {
        private Func<string, bool> mFunctionOK;

        public ShoppingCardPswDialog(Window owner ) : base("", owner)
        {

        }

        public void SetAction(Func<string, bool> fun)
        {
            mFunctionOK = fun;
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "请输入";
            tvHint.Text = "";
            SetPswType();
        }

        public override void OnClickConfirm()
        {
            // base.OnClickConfirm is not called here, so the check function alone decides whether
            // the dialog closes.
            if (mFunctionOK == null)
            {
                this.Close();
                return;
            }
            if (mFunctionOK.Invoke(tvInput.Text))
            {
                this.Close();
            }
            else
            {
                tvHint.Text = "密码错误，请重新输入";
            }
        }

        public void SetPswType()
        {
            // Clears the placeholder and then switches the box to masked entry through ViewUtils.
            tvInput.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "");
            Ride.Resources.ViewUtils.SetPasswordType(tvInput);
        }
    }
}
