/*
 * Shows the recharge amount and waits for a payment code, which ScanGunHelper extracts from the
 * dialog's text input and passes to OnGetCode. Each code starts a MemberRechargeMicroPayTask,
 * whose progress messages are shown in tvHint. When the task finishes, it either hands the
 * MemberRechargeResult to the SetListener action and closes, or shows the error and stops the
 * spinner. mIsPaying blocks a second code and guards closing while a task runs. A task is released
 * when a new one replaces it and when the dialog closes.
 */
using log4net.Util;
using Newtonsoft.Json;
using Ride.hardware.scangun;
using Ride.module.runnable;
using Ride.module.runnable.task.pay;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.module.order.model;
using Ride.net.Result;
using Ride.util;
using Ride.view.window;
using System;
using System.Windows;
using System.Windows.Input;

using System.Windows.Media;
using model = Ride.module.order.model;

namespace Ride.view.dialog
{
    public partial class RechargeMicroPayDialog : BaseDialog
    {
        private ScanGunHelper mScaGunHelper;
        /// <summary>
        /// Set when a task starts and cleared when it completes or when the user confirms closing.
        /// While true, new codes and unconfirmed closes are refused.
        /// </summary>
        private bool mIsPaying = false;
        decimal mPrice;
        decimal mChargePrice;
        string mCardNo;
        string recharge_id;
        private Action<MemberRechargeResult> mActionSucceed;
        private MemberRechargeMicroPayTask mTaskPay;
        private System.Windows.Media.Animation.Storyboard mStoryBoard;

        public RechargeMicroPayDialog(decimal price, decimal chargePrice, string cardNo, string recharge_id, Window owner = null) : base(owner)
        {
            mCardNo = cardNo;
            mChargePrice = chargePrice;
            mPrice = price;
            this.recharge_id = recharge_id;
            InitializeComponent();
        }

        protected override void InitData()
        {
            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener(OnGetCode);
        }

        public void OnGetCode(string code,bool scanGun)
        {
            if (mIsPaying)
            {
                ToastWaring("请先等待上一笔支付完成");
                return;
            }
            RunOnUiThread(() =>
            {
                tvHint.Text = "正在处理...";
            });
            mIsPaying = true;
            // Releases any earlier task before a new one replaces it.
            mTaskPay?.Release();
            mTaskPay = new MemberRechargeMicroPayTask(mPrice,mChargePrice,code,mCardNo,recharge_id);
            mTaskPay.setListener((queryMsg) => {
                RunOnUiThread(() =>
                {
                    tvHint.Text = queryMsg;
                });
            });
            mTaskPay.SetDoneAction((payRes) =>
                {
                    // Results that arrive after the dialog has closed are dropped.
                    if (isClosed) {
                        return;
                    }
                    mIsPaying = false;
                if (payRes.IsSucceed)
                {
                    MemberRechargeResult pay = payRes.Data;
                    // The listener runs before Close, and both are skipped if the dialog closed in
                    // the meantime.
                    RunOnUiThread(() =>
                    {
                        if (isClosed) {
                            return;
                        }
                        mActionSucceed?.Invoke(pay);
                        
                        Close();
                    });
                }
                else
                {
                        RunOnUiThread(() =>
                        {
                            if (isClosed) {
                                return;
                            }
                            // On failure the scan image replaces the spinner and the error stays
                            // in tvHint. Because mIsPaying is already false, another code can be
                            // scanned.
                            StopAnim();
                            tvHint.Text = payRes.ErrMsg;
                        });
                        Logger.Error(payRes);
                }
            });
            mTaskPay.ExecAsync();
            // The spinner starts after the task has been launched.
            RunOnUiThread(StartAnim);
        }

        public override void InitView()
        {
            tvPrice.Text = "￥" + mPrice.ToString("F");
            tbExit.Visibility = LoginWindow.IsTouchModel ? Visibility.Visible : Visibility.Hidden;
            tbExit.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                Close();
                e.Handled = true;
            };
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Typed characters go to the scan helper, which reports assembled codes through the
            // OnGetCode listener set in InitData.
            mScaGunHelper.Analysis(e);
        }

        public void SetListener(Action<MemberRechargeResult> action)
        {
            mActionSucceed = action;
        }

        private void StartAnim()
        {
            ivMicroPay.Visibility = Visibility.Collapsed;
            ivLoadingView.Visibility = Visibility.Visible;
            // The storyboard is built only once: a 0 to 360 degree rotation of the loading image
            // about its centre, two seconds per turn, repeating forever. Later calls just restart
            // it.
            if (mStoryBoard == null)
            {
                mStoryBoard = new System.Windows.Media.Animation.Storyboard();
                ivLoadingView.RenderTransform = new RotateTransform();
                ivLoadingView.RenderTransformOrigin = new Point(0.5, 0.5);
                var dbAnim = new System.Windows.Media.Animation.DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(2)));
                dbAnim.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
                System.Windows.Media.Animation.Storyboard.SetTarget(dbAnim, ivLoadingView);
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(dbAnim, new PropertyPath("RenderTransform.Angle"));
                mStoryBoard.Children.Add(dbAnim);
            }
            mStoryBoard.Begin();
        }

        private void StopAnim()
        {
            ivMicroPay.Visibility = Visibility.Visible;
            ivLoadingView.Visibility = Visibility.Collapsed;
            mStoryBoard?.Stop();
        }

        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (mIsPaying)
            {
                e.Cancel = true;
                // Closing is cancelled and a confirmation is posted. Confirming clears mIsPaying,
                // so the repeated Close goes through.
                PostDelay(() =>
                {
                    this.AlertDialog("顾客可能正在支付，是否确认取消支付？", () =>
                    {
                        mIsPaying = false;
                        Close();
                    }, null, "确定", "取消");
                });
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The running or last task is released once the dialog has closed.
            mTaskPay?.Release();
        }
    }




}
