/*
 * Takes a scan-code payment for a count-card purchase. The constructor stores the package id, card
 * number, staff id and price. InitData links a ScanGunHelper, so characters passed in from
 * OnTextInput are assembled into a code that reaches OnGetCode. OnGetCode starts a
 * BuySecondaryCardMicroPayTask and a spinner, and shows the task's progress messages in tvHint. A
 * successful result goes to the callback given through SetListener and the dialog closes; a
 * failure stops the spinner and shows the error. Closing while a payment is running is held back
 * until the cashier confirms.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ride.hardware.scangun;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.pay;
using Ride.net.result;
using Ride.util;
using Ride.view.window;
using Path = System.Windows.Shapes.Path;

namespace Ride.view.dialog
{
    public partial class BuySecondaryCardMicroPayDialog : BaseDialog
    {
        private ScanGunHelper mScaGunHelper;
        /// <summary>
        /// True from the moment a code is accepted until the task's done action or a confirmed
        /// cancel; it blocks new scans and closing.
        /// </summary>
        private bool mIsPaying;

        /// <summary>
        /// Called only with a successful result, just before the dialog closes.
        /// </summary>
        System.Action<BuySecondaryCardResult> mActionSucceed;

        private BuySecondaryCardMicroPayTask mTaskPay;
        private string mCardNo;
        private string count_card_id;
        private string sale_staff_id;
        private string mPrice;
        private Storyboard mStoryBoard;

        public BuySecondaryCardMicroPayDialog(string countCard, string cardNo, string saleStaffId, string price, System.Windows.Window owner = null) : base(owner)
        {
            this.mCardNo = cardNo;
            this.count_card_id = countCard;
            this.sale_staff_id = saleStaffId;
            this.mPrice = price;

            InitializeComponent(); 
        }

        protected override void InitData()
        {
            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener(OnGetCode);
            tvPrice.Text = mPrice;
        }

        public void OnGetCode(string code, bool scanGun)
        {
            // A second scan while a payment is running is refused.
            if (mIsPaying)
            {
                ToastWaring("请先等待上一笔支付完成");
                return;
            }
            RunOnUiThread(() => {
                tvHint.Text = "正在处理...";
            });
            mIsPaying = true;
            // Any earlier task is released before the new one is created.
            mTaskPay?.Release();
            mTaskPay = new BuySecondaryCardMicroPayTask(count_card_id, mCardNo, sale_staff_id, code);
            mTaskPay.setListener(queryMsg =>
            {
                RunOnUiThread(() =>
                {
                    tvHint.Text = queryMsg;
                });
            });
            // The flag is cleared before branching, so a failed payment allows a new scan. UI work
            // is posted, and isClosed is checked again inside it.
            mTaskPay.SetDoneAction((payRes) =>
            {
                if (isClosed)
                    return;
                mIsPaying = false;
                if (payRes.IsSucceed)
                {
                    var pay = payRes.Data;
                    RunOnUiThread(() =>
                    {
                        if (isClosed)
                            return;
                        mActionSucceed?.Invoke(pay);
                        Close();
                    });
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        if (isClosed)
                            return;
                        StopAnim();
                        tvHint.Text = payRes.ErrMsg;
                    });
                    Logger.Error(payRes);
                }
            });
            mTaskPay.ExecAsync();
            RunOnUiThread(StartAnim);
        }

        public override void InitView()
        {
            // The exit button appears only in touch mode; keyboards use Esc through OnEscKeyDown.
            tbExit.Visibility = LoginWindow.IsTouchModel ? Visibility.Visible : Visibility.Hidden;
            tbExit.PreviewMouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
            {
                Close();
                e.Handled = true;
            };
        }


        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Each text input goes to the scan helper, which calls OnGetCode once it has a
            // complete code.
            mScaGunHelper.Analysis(e);
        }

        public void SetListener(Action<BuySecondaryCardResult> action)
        {
            this.mActionSucceed = action;
        }

        private void StartAnim()
        {
            ivMicroPay.Visibility = Visibility.Hidden;
            ivLoadingView.Visibility = Visibility.Visible;
            // The storyboard is built once: a 0-to-360-degree turn every 2 seconds around the
            // image centre, repeating forever. Later calls only restart it.
            if (mStoryBoard == null)
            {
                mStoryBoard = new Storyboard();
                ivLoadingView.RenderTransform = new RotateTransform();
                ivLoadingView.RenderTransformOrigin = new Point(0.5, 0.5);
                var rotationAnimation = new DoubleAnimation(0d, 360, new Duration(TimeSpan.FromSeconds(2)));
                rotationAnimation.RepeatBehavior = RepeatBehavior.Forever;
                Storyboard.SetTarget(rotationAnimation, ivLoadingView);
                Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath("RenderTransform.Angle"));
                mStoryBoard.Children.Add(rotationAnimation);
            }

            mStoryBoard.Begin();
        }

        private void StopAnim()
        {
            ivMicroPay.Visibility = Visibility.Visible;
            ivLoadingView.Visibility = Visibility.Hidden;
            mStoryBoard?.Stop();
        }

        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing during a payment is cancelled and a confirmation is shown after 100 ms.
            // Confirming clears the flag and calls Close again, which then goes through.
            if (mIsPaying)
            {
                e.Cancel = true;
                PostDelay(() =>
                {
                    this.AlertDialog("顾客可能正在支付，是否确认取消支付？", () =>
                    {
                        mIsPaying = false;
                        this.Close();
                    }, null, "确定");
                }, 100);
            }
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e); 
            // The task is released once the dialog has closed.
            mTaskPay?.Release();
        }

    }
}
