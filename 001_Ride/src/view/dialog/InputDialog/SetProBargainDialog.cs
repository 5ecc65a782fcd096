/*
 * Takes a new order total and accepts it only if it differs from the current total by no more than
 * the limit set through SetLimiting. An accepted price closes the dialog and is passed to the
 * action as a float.
 */
using Ride.util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog.InputDialog
{
    public class SetProBargainDialog : BaseKeyboardInputDialog
    {
        private Action<float> mAction;
        private float mOrderPrice;
        /// <summary>
        /// Maximum allowed difference. -1 means the range could not be fetched, and if SetLimiting
        /// is never called the value stays 0, so only the unchanged total passes.
        /// </summary>
        private float mLimiting;

        public SetProBargainDialog( float orderPrice, Window owner = null) : base("", owner)
        {
            mOrderPrice = orderPrice;
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "订单议价";
            tvHint.Text = "请输入新的价格";
        }

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            string input = tvInput.Text;

            // Negative prices are rejected and the box cleared before the limit is checked.
            if (input.Trim(2) < 0)
            {
                tvHint.Text = "错误的金额，请输入新的价格";
                tvInput.Clear();
                return;
            }


            float limit = mLimiting;


            // Example: with an order of 100 and a limit of 10, prices from 90 to 110 are accepted.
            // A price of 89 shows the range warning and puts the current total in the hint.
            if (Math.Abs(limit-(-1)) < 0.001)
            {
                Toast.ErrorGlobal("获取议价范围错误");
            }
            else if (Math.Abs(mOrderPrice - input.Trim(2)) > limit)
            {
                Toast.WaringGlobal("议价差额必须在" + DecimalUtils.Format(limit) + "之间");
                tvHint.Text = "当前订单总价" + DecimalUtils.Format(mOrderPrice) + "元";
            }
            else
            {
                Close();
                mAction?.Invoke(input.Trim(2));
            }
           
        }

        public void SetAction(Action<float> action)
        {
            mAction = action;
        }
        public void SetLimiting(float limiting)
        {
            mLimiting = limiting;
        }
    }
}
