/*
 * Takes a customer's payment code from a scan gun for a membership opening, renewal or upgrade
 * order and runs the payment as an UpgradeVipMicroPayTask. Keyboard text input goes to
 * ScanGunHelper, which calls OnGetCode with each code it assembles. While a task is outstanding,
 * mIsPaying blocks a second scan and holds back closing the window. Task progress and errors are
 * written to tvHint and a spinner runs during payment. A successful result goes to the listener
 * set with SetListener, and then the dialog closes.
 */
using Ride.hardware.scangun;
using Ride.module.runnable.task.pay;
using Ride.module.runnable.task.result;
using Ride.net.result;
using Ride.util;
using Ride.view.window;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Ride.view.dialog {
    /// <inheritdoc cref="BaseDialog" />
    /// <summary> 会员开卡/续费/升级付款码支付弹框。</summary>
    public partial class UpgradeVipMicroPayDialog : BaseDialog {
        private ScanGunHelper mScaGunHelper;         // 扫码枪帮助类
        private bool mIsPaying;                      // 当前是否正在支付
        private decimal mPrice;                      // 开卡/续费/升级的金额
        private string mCardNo;                      // 会员卡号：开卡/续费的时候是选中的卡号，升级的时候是当前会员卡号
        private string mRemark;                      // 备注，续费只传续费天
        private string mOrderNo;                     // 会员开卡/续费/升级订单号
        private Action<UpgradeVipResult> mActionSucceed;     // 支付成功回调
        private UpgradeVipMicroPayTask mTaskPay;             // 执行支付任务类
        private Storyboard mStoryBoard;                      // 扫码动画

        public UpgradeVipMicroPayDialog(string no, decimal price, string cardNo, string remark = "", Window owner = null) : base(owner) {
            mOrderNo = no;
            mCardNo = cardNo;
            mPrice = price;
            mRemark = remark;
            InitializeComponent();
        }

        protected override void InitData() {
            mScaGunHelper = new ScanGunHelper();
            // Scanned codes reach OnGetCode through this listener.
            mScaGunHelper.SetListener(OnGetCode);
        }

        /// <summary>
        /// 扫码结果
        /// </summary>
        public void OnGetCode(string code, bool scanGun) {
            // Only one payment runs at a time; a scan during a payment just shows a warning.
            if (mIsPaying) {
                ToastWaring("请先等待上一笔支付完成");
                return;
            }
            RunOnUiThread(() => {
                tvHint.Text = "正在处理...";
            });
            // The flag is set before the task starts, so any scan or close attempt during the
            // payment is held back.
            mIsPaying = true;
            // An earlier task, for example one that failed, is released before a new one replaces
            // it.
            mTaskPay?.Release();
            mTaskPay = new UpgradeVipMicroPayTask(mPrice, code, mCardNo, mOrderNo, mRemark);
            mTaskPay.setListener(queryMsg => {
                RunOnUiThread(() => {
                    tvHint.Text = queryMsg;
                });
            });
            mTaskPay.SetDoneAction(payRes => {
                // Results that arrive after the dialog closed are dropped; the UI-thread checks
                // repeat this because closing can happen before the queued work runs.
                if (isClosed) {
                    return;
                }
                // Clearing the flag here lets a failed payment be retried with a new scan.
                mIsPaying = false;
                if (payRes.IsSucceed) {
                    UpgradeVipResult pay = payRes.Data;
                    RunOnUiThread(() => {
                        if (isClosed) {
                            return;
                        }
                        mActionSucceed?.Invoke(pay);
                        Close();
                    });
                } else {
                    RunOnUiThread(() => {
                        if (isClosed) {
                            return;
                        }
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
            // The "F" format usually gives two decimals, so a price of 99.5 shows as ￥99.50.
            tvPrice.Text = "￥" + mPrice.ToString("F");
            tbExit.Visibility = LoginWindow.IsTouchModel ? Visibility.Visible : Visibility.Hidden;
            tbExit.PreviewMouseLeftButtonDown += (sender, e) => {
                Close();
                e.Handled = true;
            };
        }

        protected override void OnTextInput(TextCompositionEventArgs e) {
            base.OnTextInput(e);
            // Every typed character is passed to the scan gun helper, which builds codes from
            // them.
            mScaGunHelper.Analysis(e);
        }

        /// <summary>
        /// 设置支付成功监听！
        /// </summary>
        /// <param name="action"></param>
        public void SetListener(Action<UpgradeVipResult> action) {
            mActionSucceed = action;
        }

        private void StartAnim() {
            ivMicroPay.Visibility = Visibility.Hidden;
            ivLoadingView.Visibility = Visibility.Visible;
            // The storyboard is built once on first use and then reused; it spins the loading
            // image from 0 to 360 degrees every 2 s without end.
            if (mStoryBoard == null) {
                mStoryBoard = new Storyboard();
                ivLoadingView.RenderTransform = new RotateTransform();
                ivLoadingView.RenderTransformOrigin = new Point(.5, .5);
                var da = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(2)));
                da.RepeatBehavior = RepeatBehavior.Forever;
                Storyboard.SetTarget(da, ivLoadingView);
                Storyboard.SetTargetProperty(da, new PropertyPath("RenderTransform.Angle"));
                mStoryBoard.Children.Add(da);
            }
            mStoryBoard.Begin();
        }

        private void StopAnim() {
            ivMicroPay.Visibility = Visibility.Visible;
            ivLoadingView.Visibility = Visibility.Hidden;
            mStoryBoard?.Stop();
        }

        protected override bool OnEscKeyDown() {
            Close();
            return true;
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            if (mIsPaying) {
                // While paying, closing is cancelled and the user is asked to confirm 100 ms
                // later; confirming clears the flag, so the repeated Close goes through.
                e.Cancel = true;
                PostDelay(() => {
                    this.AlertDialog("顾客可能正在支付，是否确认取消支付？", () => {
                        mIsPaying = false;
                        Close();
                    });
                }, 100);
            }
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Releases the payment task once the window is gone.
            mTaskPay?.Release();
        }
    }
}
