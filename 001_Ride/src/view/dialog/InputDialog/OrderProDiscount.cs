/*
 * Single-item discount dialog that takes a fraction between 0 and 1. Confirm parses the text to
 * two decimals and refuses values at or below 0 or above 1 with a hint. Otherwise it passes the
 * value to the SetAction callback and closes.
 */
using Ride.util;
using System;

namespace Ride.view.dialog.InputDialog
{
    //单品折扣
    public class OrderProDiscount : BaseKeyboardInputDialog
    {
        public OrderProDiscount(string defValue = "", System.Windows.Window owner = null) : base(defValue, owner)
        {
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = ("单品折扣");
            tvHint.Text = ("请输入折扣(0-1)");
        }

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            // For example, '0.85' passes as 0.85, while '0' or '1.5' keep the dialog open.
            float price = DecimalUtils.Trim(tvInput.Text, 2);
            if (price > 1 || price <= 0)
            {
                tvHint.Text = ("错误的折扣,请重新输入(0-1)");
                return;
            }
            
            mAction?.Invoke(price);
            Close();
        }

        Action<float> mAction;

        public void SetAction(Action<float> action)
        {
            mAction = action;
        }
    }
}
