/*
 * Price dialog that passes the entered text to a caller's function on confirm. When
 * IsInputProPrice is set, values above 10000 are refused with a hint and the input is cleared. A
 * false result also clears the input and asks again, and a true result closes. With no function
 * set, confirm just closes.
 */
using Ride.module.order.model;
using Ride.util;
using System;

namespace Ride.view.dialog.InputDialog
{
    public class InputPriceDialog : BaseKeyboardInputDialog
    {
        private Func<string, bool> mFunctionOK;
        System.Collections.Generic.List<RefundPay> mListPay;
        float mDistributableMoney;
        public long newTime;

        public InputPriceDialog(System.Windows.Window owner) : base("", owner)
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

            string input = tvInput.Text;

            if (IsInputProPrice && DecimalUtils.Trim(input, 2) > 10000)
            {
                tvHint.Text = "价格输入有误，请重新输入";
                tvInput.Clear();
                return;
            }

            if (mFunctionOK(input))
            {
                Close();
            }
            else
            {
                tvHint.Text = "输入有误，请重新输入";
                tvInput.Clear();
            }
        }
    }
}
