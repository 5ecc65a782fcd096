/*
 * Keyboard dialog whose confirm result comes from a caller's function. SetAction stores a function
 * of the entered text. OnClickConfirm closes when that function returns true and shows a retry
 * hint when it returns false. With no function set, confirm just closes. SetPswType masks the box
 * and blanks its placeholder, and the password dialogs here build on this class.
 */
using Ride.module.order.model;
using Ride.Resources;
using System;
using System.Collections.Generic;

namespace Ride.view.dialog.InputDialog
{
    public class InputNumDialog : Ride.view.dialog.InputDialog.BaseKeyboardInputDialog
    {
        private Func<string, bool> mFunctionOK;
        List<RefundPay> mListPay;
        float mDistributableMoney;

        public InputNumDialog(System.Windows.Window owner) : base("", owner)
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
        }

        public override void OnClickConfirm()
        {
            if (mFunctionOK == null)
            {
                Close();
                return;
            }

            if (mFunctionOK(tvInput.Text))
            {
                Close();
            }
            else
            {
                tvHint.Text = "密码错误，请重新输入";
            }
        }

        public void SetPswType()
        {
            tvInput.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "");
            ViewUtils.SetPasswordType(tvInput);
        }
    }
}
