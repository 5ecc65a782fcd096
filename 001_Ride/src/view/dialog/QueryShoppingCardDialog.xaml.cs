/*
 * Looks up a shopping card from three input sources: scan-gun keystrokes, IC card reader callbacks
 * and, when the shop allows it, manual number entry. All three feed Query. Query runs a
 * QueryShoppingCardTask asynchronously and spins a loading image until the task's done action
 * runs. On success the dialog closes and passes the ShoppingCard to ActionOk; otherwise the error
 * text goes to tvHint. mIsQuery blocks a second lookup while one runs, and the reader watcher
 * registered in InitData is removed in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ride.hardware.reader;
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.shoppingcard;
using Ride.util;
using Ride.module.order.model;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.module.shop;
using Ride.net;
using Newtonsoft.Json;
using Ride.module.order;
using Ride.view.dialog.InputDialog;
using Ride.module.setting;

namespace Ride.view.dialog
{
    /// <summary>
    /// QueryShoppingCardDialog.xaml 的交互逻辑
    /// </summary>
    public partial class QueryShoppingCardDialog : BaseDialog, ReaderWatcher
    {
        public QueryShoppingCardDialog(Window owner = null, Ride.module.order.model.Order order = null) : base(owner)
        {
            mOrder = order;
            InitializeComponent();
        }


        /// <summary>
        /// 扫码枪
        /// </summary>
        private ScanGunHelper mScaGunHelper;
        private System.Action<PayMethod> mAction;
        protected override void InitData()
        {
            // The manual-entry hotkey comes from the shopping-card pay shortcut and is also shown
            // in the label text.
            var key = PayShotCut.Get().ShoppingCardPay;
            if (ShopConfigUtils.Get().AllowInputShoppingCardManually())
            {
                tvInput.Visibility = Visibility.Visible;
                tvInput.Text = string.Format("手动输入({0})", key);

                tvInput.OnClickDown((sender, e) =>
                {
                    ManualInput();
                    e.Handled = true;
                });

                Map<Key, System.Action> map = new Map<Key, System.Action>();
                map.Put(key, () =>
                {
                    ManualInput();
                }, KeyAlreadyExistAction.REPLACE);
                HotKeyManager.Get().Register(this, map);
            }

            // Scans are ignored once the dialog is closed, since the helper can still raise its
            // listener.
            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener((code, b) =>
            {
                if (isClosed) return;
                Query(code);
            });

            // The dialog registers as a watcher before asking the reader manager to start, so
            // reads go to OnReadSuc.
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning();
        }

        private bool mIsQuery;
        private float mPrice;
        private QueryShoppingCardTask mTaskQuery;
        private Ride.module.order.model.Order mOrder;

        private void Query(string code)
        {
            if (mIsQuery)
            {
                ToastWaring("正在查询", 2);
                return;
            }
            
            mTaskQuery = new QueryShoppingCardTask(code);
            mTaskQuery.SetDoneAction((TaskResult<ShoppingCard> res) =>
            {
                // A result arriving after closing is dropped without touching the view or clearing
                // mIsQuery.
                if (isClosed) return;
                mIsQuery = false;
                StopAnim();

                if (res.IsSucceed)
                {
                    // The dialog closes before ActionOk runs, so the card handler sees it already
                    // closed.
                    Close();
                    ActionOk?.Invoke(res.Data);
                }
                else if (res.ErrCode.Equals("ERROR_NOT_FOUND"))
                {
                    tvHint.Text = res.ErrMsg;
                }
                else
                {
                    tvHint.Text = res.ErrMsg;
                }
            });
            // The hint and animation are set on the UI thread because reader callbacks may arrive
            // on another thread. Both and mIsQuery are set before the task starts, so its done
            // action always comes after them.
            RunOnUiThread(() =>
            {
                tvHint.Text = "正在查询...";
                StartAnim();
            });
            mIsQuery = true;
            mTaskQuery.ExecAsync();


        }

        public Action<ShoppingCard> ActionOk { get; set; }

        private void ManualInput()
        {
            // Dots are disabled because card numbers are whole numbers; each submitted number goes
            // through the same Query path as scans.
            var dialog = new InputNumDialog(this);
            dialog.tvHint.Text = "输入购物卡号";
            dialog.mAllowInputDot = false;
            dialog.SetAction(code =>
            {
                Query(code);
                return true;
            });
            dialog.ShowDialog();
        }

        public override void InitView()
        {
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Keystrokes are fed to the scan-gun helper, which assembles them into a code and
            // calls the listener.
            mScaGunHelper.Analysis(e);
        }
        protected override void OnClosed(EventArgs e)
        {
            // The watcher is removed before base closing, so reads no longer reach this dialog.
            ICReaderManager.Get().UnRegisterWatcher(this);

            base.OnClosed(e);
        }

        private Storyboard mStoryBoard;

        private void StartAnim()
        {
            ivReadCard.Visibility = Visibility.Collapsed;
            ivLoadingView.Visibility = Visibility.Visible;

            // The storyboard is built once: a 0 to 360 degree rotation about the image centre
            // every 2 seconds, repeating forever. Later calls just restart it.
            if (mStoryBoard == null)
            {
                mStoryBoard = new Storyboard();

                ivLoadingView.RenderTransform = new RotateTransform();
                ivLoadingView.RenderTransformOrigin = new Point(0.5, 0.5);
                DoubleAnimation animation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(2)));
                animation.RepeatBehavior = RepeatBehavior.Forever;

                Storyboard.SetTarget(animation, ivLoadingView);
                Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.Angle"));
                mStoryBoard.Children.Add(animation);
            }

            mStoryBoard.Begin();
        }


        private void StopAnim()
        {
            ivReadCard.Visibility = Visibility.Visible;
            ivLoadingView.Visibility = Visibility.Collapsed;
            // The null check covers StopAnim being called before any StartAnim has built the
            // storyboard.
            mStoryBoard?.Stop();
        }

        protected override bool OnEscKeyDown()
        {
            // Esc closes without a result, so ActionOk is not called.
            Close();
            return true;
        }

        public void OnReadSuc(string code)
        {
            if (isClosed) return;
            Query(code);
        }

        public void OnReadFail(string errMsg)
        {
        }
    }
}
