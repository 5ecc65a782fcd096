/*
 * Collects a number the searched prices must contain, closes, and hands the raw text to the action
 * from SetAction without parsing or validating it.
 */
using Ride.util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog.InputDialog
{
    public class SearchPriceDialog : BaseKeyboardInputDialog
    {
        private Action<string> mAction;
        private bool mIsLoading;

        public SearchPriceDialog(string defValue = "", Window owner = null) : base(defValue, owner)
        {
           
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "单价搜索";
            tvHint.Text = "价格所包含的金额数字";
            // Dots are disallowed, so only digit fragments can be entered.
            mAllowInputDot = false;
        }

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            string value = tvInput.Text;
            // Close runs before the action, so the action sees the dialog already closed.
            Close();
            mAction?.Invoke(value);
        }

        public void SetAction(Action<string> action)
        {
            mAction = action;
        }

    }
}
