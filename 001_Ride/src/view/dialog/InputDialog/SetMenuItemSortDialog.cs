/*
 * Asks for a sort number, pre-filled with the given default, and after closing passes it to the
 * action as a float parsed with Trim(3).
 */
using Ride.util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog.InputDialog
{
    public class SetMenuItemSortDialog : BaseKeyboardInputDialog
    {
        private Action<float> mAction;
        private bool mIsLoading;
        private string mSort;

        public SetMenuItemSortDialog(string defValue = "", Window owner = null) : base(defValue, owner)
        {
            mSort = defValue;

        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "功能排序";
            tvHint.Text = "请输入序号";
        }

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            // mSort holds the constructor's default and is used only when the box text is null.
            string input = tvInput.Text ?? mSort;
            Close();
            // The dialog is already closed when the action runs.
            mAction?.Invoke(input.Trim(3));
        }

        public void SetAction(Action<float> action)
        {
            mAction = action;
        }

    }
}
