/*
 * Identifies a member from a scan-gun code, an IC card read or a face login, and hands the found
 * Member to the action given to setOKAction. All three sources feed Query, which enqueues a
 * QueryMemberTask, spins a loading image while it runs, and on success closes the dialog before
 * invoking the action. mIsLoading blocks overlapping queries until Error clears it. The time of
 * the first keystroke is compared with the query time to flag codes typed by hand. Closing
 * unregisters the card reader watcher, cancels face login and stops the animation.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.reader;
using Ride.hardware.scangun;
using Ride.util;
using Ride.abcp;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.member.model;
using Ride.view.window;

namespace Ride.view.dialog
{
    /// <summary>
    /// ScanLoginMemberDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ScanLoginMemberDialog : BaseDialog, ReaderWatcher
    {
        private ScanGunHelper mScaGunHelper;
        private Storyboard mStoryBoard;

        public ScanLoginMemberDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            if (LoginWindow.IsTouchModel)
            {
                tbClose.Visibility = Visibility.Visible;
            }

            ViewOnClick.OnClickDown(tbClose, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener((code,scanGun) =>
            {
                Query(code);
            });

            Closed += (sender, args) =>
            {
                StopAnim();
            };
        }

        public override void InitView()
        {
            base.InitView();
            ICReaderManager.Get().OpenIfNotRunning();
            ICReaderManager.Get().RegisterWatcher(this);

            // The face login callback may arrive after the dialog closes, so it checks isClosed
            // before switching to the UI thread.
            QtUtils.Get().callFaceLogin("login", (suc, msg, no) =>
            {
                if (isClosed) return;
                RunOnUiThread(() =>
                {
                    if (suc)
                    {
                        Query(no);
                    }
                    else
                    {
                        Error(msg);
                    }
                });
            });
        }

        private void Query(String no)
        {
            if (isClosed)
            {
                return;
            }

            // While a query is in flight, any new code is dropped and only the hint text changes.
            if (mIsLoading)
            {
                tvHint.Text = "正在查询..";
                return;
            }


            newTime = DateUtils.getTimeStamp();
            // Average time per character above 200 marks the code as typed by hand. For example,
            // first keystroke at 1000, query at 3000 and an 8-character code give 2000 / 8 = 250,
            // so the flag is true.
            var isHandInputNoQuery = (newTime - firstInputTime) / no.Length > 200;

            // A zero firstInputTime means no keystroke was seen, as with card or face input, so
            // the code is never treated as hand-typed.
            if (firstInputTime == 0)
            {
                isHandInputNoQuery = false;
            }
            
            mIsLoading = true;
            StartAnim();
            TaskManager.Get().Enqueue<Member>(new QueryMemberTask(no), result =>
            {
                if (isClosed) return;
                if (result.IsSucceed)
                {
                    // The dialog is closed before the action runs, and the flag is set on the
                    // returned Member so the receiver can tell typed codes from scanned ones.
                    StopAnim();
                    Close();
                    result.Data.is_InputVipNoQueryVip = isHandInputNoQuery;
                    mOKAction?.Invoke(result.Data);
                }
                else
                {
                    Error(result.ErrMsg);
                }
            });
        }

       


        /// <summary>
        /// Resets mIsLoading so that the next scan, card read or face result can start a new query.
        /// </summary>
        private void Error(String errMsg)
        {
            if (isClosed)
            {
                return;
            }

            StopAnim();
            tvHint.Text = errMsg;
            mIsLoading = false;
        }

        private long firstInputTime;
        private long newTime;
        private Action<Member> mOKAction;
        private bool mIsLoading;

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Only the first keystroke is timed, because isFirstInputTime is never set back to
            // true.
            if (isFirstInputTime)
            {
                firstInputTime = DateUtils.getTimeStamp();
                isFirstInputTime = false;
            }
            
            mScaGunHelper.Analysis(e);
        }

        private bool isFirstInputTime = true;

        private void StartAnim()
        {
            try
            {
                ivScan.Visibility = Visibility.Collapsed;
                ivLoadingView.Visibility = Visibility.Visible;
                // The storyboard is built once and reused; it turns ivLoadingView from 0 to 360
                // degrees every 2 seconds around its centre, forever.
                if (mStoryBoard == null)
                {
                    mStoryBoard = new Storyboard();
                    this.ivLoadingView.RenderTransform = new RotateTransform();
                    this.ivLoadingView.RenderTransformOrigin = new Point(0.5, 0.5);
                    DoubleAnimation d = new DoubleAnimation(0.0, 360, new Duration(TimeSpan.FromSeconds(2.0)));
                    d.RepeatBehavior = RepeatBehavior.Forever;
                    Storyboard.SetTarget(d, this.ivLoadingView);
                    Storyboard.SetTargetProperty(d, new PropertyPath("RenderTransform.Angle"));
                    mStoryBoard.Children.Add(d);
                }
                mStoryBoard.Begin();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "StartAnimException");
            }
        }

        private void StopAnim()
        {
            try
            {
                ivScan.Visibility = Visibility.Visible;
                ivLoadingView.Visibility = Visibility.Collapsed;
                // The null-conditional is needed because StopAnim can run from Error or Closed
                // before StartAnim ever built the storyboard.
                mStoryBoard?.Stop();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void setOKAction(Action<Member> action)
        {
            mOKAction = action;
        }


        protected override void OnClosed(EventArgs e)
        {
            ICReaderManager.Get().UnRegisterWatcher(this);
            QtUtils.Get().cancelFaceLogin();
            base.OnClosed(e);
        }

        /// <summary>
        /// Card reader results are moved onto the UI thread before Query touches controls.
        /// </summary>
        public void OnReadSuc(string data)
        {
            RunOnUiThread(() =>
            {
                if (!isClosed)
                {
                    Query(data);
                }
            });
        }

        public void OnReadFail(string errMsg)
        {
            RunOnUiThread(() => { Error(errMsg); });
        }
    }
}
