/*
 * Runs a shopping-card recharge paid by a customer's scanned payment code, inside a modal dialog.
 * Keystrokes reaching the window go through OnTextInput into ScanGunHelper, which hands each
 * finished code to OnGetCode. OnGetCode starts a ShoppingCardRechargeMicroPayTask for the fixed
 * price, gift amount and card number, streams the task's status text into tvHint and spins a
 * loading image. The mIsPaying flag is shared by the scan handler, the task's done callback and
 * OnClosing, so new scans are refused while a payment is in flight and closing mid-payment asks
 * for confirmation. On success the action passed to SetListener receives the result and the dialog
 * closes.
 */
using Ride.module.runnable.task.pay;
using Ride.module.runnable.task.result;
using Ride.net.Result;
using Ride.util;
using Ride.view.window;
using System;
using Ride.hardware.scangun;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;

namespace Ride.view.dialog {
    /// <summary>
    /// 充值-扫码支付
    /// </summary>
    public partial class ShoppingCardRechargeMicroPayDialog : BaseDialog {
        private ScanGunHelper mScaGunHelper;
        /// <summary>
        /// True from the moment a code is accepted until the task reports done or the operator
        /// confirms cancelling; it gates both new scans and closing.
        /// </summary>
        private bool mIsPaying;
        private decimal mPrice;
        private decimal mGiftPrice;
        private string mCardNo;
        private Action<ShoppingCardRechargeResult> mActionSucceed;
        private ShoppingCardRechargeMicroPayTask mTaskPay;
        private Storyboard mStoryBoard;

        public ShoppingCardRechargeMicroPayDialog(decimal price, decimal giftPrice, string cardNo, System.Windows.Window owner = null) : base(owner) {
            mCardNo = cardNo;
            mGiftPrice = giftPrice;
            mPrice = price;
            InitializeComponent();
        }

        protected override void InitData() {
            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener(OnGetCode);
        }

        public void OnGetCode(string code, bool scanGun) {
            // A second scan during a payment is rejected rather than replacing the running task.
            if (mIsPaying) {
                ToastWaring("请先等待上一笔支付完成", 2);
                return;
            }
            
            RunOnUiThread(() => {
                tvHint.Text = "正在处理...";
            });
            mIsPaying = true;
            // Releases the previous, already finished task before a new one takes the field;
            // OnClosed releases the last one.
            mTaskPay?.Release();

            mTaskPay = new ShoppingCardRechargeMicroPayTask(mPrice,mGiftPrice, "刷码支付", code, mCardNo);
            mTaskPay.setListener((queryMsg) => {
                RunOnUiThread(() => {
                    tvHint.Text = queryMsg;
                });
            });

            mTaskPay.SetDoneAction((payRes) => {
                // The done callback runs off the UI thread; if the dialog is already closed the
                // result is dropped and mIsPaying is not touched.
                if (isClosed) return;

                mIsPaying = false;
                if (payRes.IsSucceed) {
                    ShoppingCardRechargeResult pay = payRes.Data;
                    RunOnUiThread(() => {
                        // Checked again because the window can close between scheduling this UI
                        // callback and running it.
                        if (isClosed) {
                            return;
                        }
                        mActionSucceed?.Invoke(pay);
                        Close();
                    });
                }
                else {
                    RunOnUiThread(() => {
                        if (isClosed) {
                            return;
                        }
                        // Failure keeps the dialog open with the error text shown, and since
                        // mIsPaying is already false the next scanned code starts a fresh attempt.
                        StopAnim();
                        tvHint.Text = payRes.ErrMsg;
                    });

                    Logger.Error(payRes);
                }
            });
            mTaskPay.ExecAsync();
            RunOnUiThread(StartAnim);
        }

        public override void InitView() {
            tvPrice.Text = "￥" + mPrice.ToString("F");
            tbExit.Visibility = LoginWindow.IsTouchModel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            tbExit.PreviewMouseLeftButtonDown += (sender, e) => Close();
        }

        protected override void OnTextInput(TextCompositionEventArgs e) {
            base.OnTextInput(e);
            // Scanner input arrives as ordinary text keystrokes; each one is fed to the helper,
            // which decides when a complete code has been read.
            mScaGunHelper.Analysis(e);
        }

        /// <summary>
        /// 支付状态变化监听
        /// </summary>
        public void SetListener(Action<ShoppingCardRechargeResult> action) {
            mActionSucceed = action;
        }

        void StartAnim(){
            ivMicroPay.Visibility = System.Windows.Visibility.Hidden;
            ivLoadingView.Visibility = System.Windows.Visibility.Visible;
            // Built once and reused on later payments: it turns ivLoadingView about its centre
            // from 0 to 360 degrees every 2 seconds without end, so it sits at 180 degrees after 1
            // second.
            if (mStoryBoard == null){
                mStoryBoard = new Storyboard();
                ivLoadingView.RenderTransform = new RotateTransform();
                ivLoadingView.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                var animation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(2)));
                animation.RepeatBehavior = RepeatBehavior.Forever;
                Storyboard.SetTarget(animation, ivLoadingView);
                Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.Angle"));
                mStoryBoard.Children.Add(animation);
            }
            mStoryBoard.Begin();
        }

        void StopAnim(){
            ivMicroPay.Visibility = System.Windows.Visibility.Visible;
            ivLoadingView.Visibility = System.Windows.Visibility.Hidden;
            mStoryBoard?.Stop();
        }

        protected override bool OnEscKeyDown(){
            Close();
            return true;
        }

        protected override void OnClosing(CancelEventArgs e){
            base.OnClosing(e);
            // Closing during a payment is cancelled and a confirmation is posted after a short
            // delay; confirming clears mIsPaying so the repeated Close passes this check.
            if (mIsPaying){
                e.Cancel = true;
                PostDelay(() => {
                    this.AlertDialog("顾客可能正在支付，是否确认取消支付？", () => {
                        mIsPaying = false;
                        Close();
                    });
                }, 100, true);
            }
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            mTaskPay?.Release();
        }
    }
}
