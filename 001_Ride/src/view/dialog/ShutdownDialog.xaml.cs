/*
 * Turns the alert dialog into a shutdown prompt whose countdown closes it and calls
 * ProcessUtils.Shutdown on reaching zero, unless the dialog is dismissed first.
 */
using Ride.module.runnable;
using Ride.util;

namespace Ride.view.dialog {
    public class ShutdownDialog : AlertDialog {
        public ShutdownDialog(System.Windows.Window owner) : base(owner) {
            TaskManager.Countdown((cur) => {
                // Once the dialog is closed, each tick returns without updating anything.
                if (isClosed) return true;
                RunOnUiThread(() => {
                    if (cur > 0){
                        tvHint.Text = $"{cur}秒后自动关机";
                    }
                    else{
                        Close();
                        ProcessUtils.Shutdown();
                    }
                });
                return false;
            }, 10, 1, 1);

            tvHint.Text = "10秒后自动关机";
            //所有按照销毁，点击空白区域也销毁
            SetClickListener(Close);
            tbSure.Text = "取消(Enter)";
            btCancel.Visibility = System.Windows.Visibility.Hidden;
            // Drops the first grid column, since the cancel button it held is hidden.
            Grid.ColumnDefinitions.RemoveAt(0);
        }
    }
}
