/*
 * Discount dialog where the user types a rate on a 1-10 scale. Each text change turns it into a
 * fraction and shows the discounted total of a copy of the order. Values above 10 snap back to 10.
 * Confirm refuses rates below the SetLimiting value; otherwise it passes the fraction to
 * ActionConfirm and closes.
 */
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;
using System;

namespace Ride.view.dialog.InputDialog
{
    public class InputDiscountDialog : BaseKeyboardInputDialog
    {
        Order mOrderCopy;
        public Action<float> ActionConfirm;

        public InputDiscountDialog(Order order, System.Windows.Window owner) : base("", owner)
        {
            mOrderCopy = order.copy();
            Init();
        }

        private void Init()
        {
            mMaxLength = 5;
            Title = "打折";
            tvTitle.Text = "请输入折扣(1-10)";
            tvInput.TextChanged += (o, e) =>
            {
                if(!mHold)
                    RefreshUI();
            };
            // Setting 10 fires the TextChanged handler above, so the hint shows the full price at
            // once.
            tvInput.Text = "10";
        }

        private void RefreshUI()
        {
            // mHold stops the reset below from running RefreshUI again. For example, '12' gives a
            // rate of 1.2, so the text becomes 10 and the next key overwrites it.
            if (DiscountRate() > 1)
            {
                mHold = true;
                tvInput.Text = "10";
                mHold= false;
                mRestInput = true;
            }
            tvHint.Text = "折后价格：" + DecimalUtils.Format(mOrderCopy.getTotalPrice() * DiscountRate());
        }

        /// <summary>
        /// 折扣率
        /// </summary>
        /// <returns></returns>
        public float DiscountRate()
        {
            // Parses the text to 3 decimals, multiplies by 0.1 and trims again: '8.5' gives 0.85
            // and '10' gives 1.
            return DecimalUtils.Trim((double)(DecimalUtils.Trim(tvInput.Text, 3) * 0.1f), 3);
        }

        float mLimiting;
        public void SetLimiting(float limiting)
        {
            mLimiting = limiting;
        }

        bool mHold;

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            float discountRate = DiscountRate();
            // mLimiting is a fraction and is shown times 10 to match the 1-10 scale. With 0.8, a
            // rate of 0.75 is refused and the message shows 8.
            if (discountRate < mLimiting)
            {
                Toast.WaringGlobal("最低折扣为" + DecimalUtils.Format(mLimiting * 10));
                return;
            }

            ActionConfirm?.Invoke(discountRate);

            Close();
        }
    }
}
