/*
 * Member check dialog: the input is masked, and the function key is labelled for requesting an SMS
 * code, which the base class sends for the member's card number. On confirm, the MD5 hash of the
 * entry is compared with both mSmsCode and the member's stored password. Either match reports true
 * to the callback and closes; otherwise a hint asks again. With no callback set, confirm just
 * closes.
 */
using Ride.module.member.model;
using Ride.util;
using System;

namespace Ride.view.dialog.InputDialog
{
    public class MemberPsdDialog : BaseKeyboardInputDialog
    {
        public Member mMember;
        Action<bool> mFunctionOK;

        public MemberPsdDialog(System.Windows.Window owner, Member member) : base("", owner)
        {
            mMember = member;
            SetVipCardNo(mMember.getCardNo());
        }

        public void SetAction(Action<bool> fun)
        {
            mFunctionOK = fun;
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "请输入";
            tvHint.Text = "";
            crlKeyboard.SetFnText("验证码(F11)");
            SetPswType();
        }

        public override void OnClickConfirm()
        {
            if (mFunctionOK == null)
            {
                Close();
                return;
            }

            string s = mMember.password;
            string md5psw =EncryptUtils.MD5(tvInput.Text);
            if (md5psw.EqualsAnyOne(mSmsCode, s))
            {
                mFunctionOK(true);
                Close();
            }
            else
            {
                tvHint.Text = "密码/验证码错误，请重新输入";
            }
        }

        public void SetPswType()
        {
            tvInput.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "");
            Ride.Resources.ViewUtils.SetPasswordType(tvInput);
        }
    }
}
