/*
 * Base for all windows. On top of the init and key routing, OnClosed marks the window closed and
 * drops its hot-key registration. It also holds placement helpers, a countdown close built on
 * PostDelay, the pay-monitor settings fetch, and thin wrappers over dialogs, toasts and
 * TaskManager.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.runnable;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.Resources;
using Ride.util;
using Ride.view.dialog;

namespace Ride.view.window
{
    /// <summary>
    /// 窗口基类：InitializeComponent 结束时依次调用 InitData、InitView、AfterInit，
    /// Esc/Enter 交给 OnEscKeyDown/OnEnterKeyDown，其余按键交给本窗口注册的快捷键。
    /// </summary>
    public abstract class BaseWindow : Window
    {
        /// <summary>
        /// Set only in OnClosed; DelayClose checks it to end a countdown once the window is gone.
        /// </summary>
        public bool isClosed = false;

        /// <summary>
        /// 快捷键熔断：有输入框的窗口关掉它，免得连续输入字母被拦下
        /// </summary>
        protected bool enableHotKeyFuse = true;

        /// <summary>
        /// 窗口因超出屏幕而被缩小过
        /// </summary>
        protected bool Scaled = false;

        protected virtual void InitData()
        {
        }

        public virtual void InitView()
        {
        }

        protected virtual void AfterInit()
        {
        }

        /// <summary>
        /// 子类先给字段赋值再调 InitializeComponent，界面元素都连上后这里才初始化
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitData();
            InitView();
            AfterInit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            // && binds tighter than ||, so each handler runs only for its own key. A handler that
            // returns false lets the key fall through to the hot keys, so an unhandled Enter can
            // still fire a registered Return hot key.
            if (e.Key == Key.Escape && OnEscKeyDown() || e.Key == Key.Return && OnEnterKeyDown())
            {
                e.Handled = true;
                return;
            }
            // The fuse flag is read on every key, so a subclass may change it at any time.
            HotKeyManager.Get().Handle(this, e, enableHotKeyFuse);
        }

        protected override void OnClosed(EventArgs e)
        {
            // isClosed is set before base.OnClosed raises the Closed event, so Closed handlers
            // already see true.
            isClosed = true;
            HotKeyManager.Get().UnRegister(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// 返回 true 表示已处理
        /// </summary>
        protected virtual bool OnEscKeyDown()
        {
            return false;
        }

        protected virtual bool OnEnterKeyDown()
        {
            return false;
        }

        protected virtual bool OnClickCloseButton()
        {
            Close();
            return true;
        }

        public virtual void HideTitleBar()
        {
            WindowStyle = WindowStyle.None;
        }

        /// <summary>
        /// 铺满主屏
        /// </summary>
        protected void FullScreen(bool topmost = false)
        {
            // WindowStyle.None and NoResize, together with explicit primary-screen bounds, let the
            // window cover the whole primary screen instead of a framed maximized window.
            WindowState = WindowState.Maximized;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = topmost;
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
        }

        /// <summary>
        /// 把窗口拉到最前并激活(开机启动时窗口可能被其他程序盖住)
        /// </summary>
        protected void ForceSetForegroundWindow()
        {
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            var topmost = Topmost;
            // Raising Topmost and then restoring it lifts the window above others without leaving
            // it pinned if the caller had it off.
            Topmost = true;
            Activate();
            Topmost = topmost;
        }

        protected void CenterWindowOnScreen()
        {
            // Uses the current Width and Height, so call it after the size is final. Example:
            // screen 1920, width 800 gives Left 560.
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
        }

        /// <summary>
        /// 移到指定屏幕并铺满
        /// </summary>
        protected void Move2Screen(System.Windows.Forms.Screen screen)
        {
            var bounds = screen.Bounds;
            // Manual start location keeps WPF from replacing Left and Top with its own position
            // when the window is shown.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
        }

        /// <summary>
        /// 倒计时关闭，每秒回调一次剩余秒数(不在UI线程)
        /// </summary>
        protected void DelayClose(int second, Action<int> onTick = null)
        {
            // Ends the chain after the window closes, so no more ticks or Close calls follow.
            if (isClosed) return;
            if (second <= 0)
            {
                RunOnUiThread(Close);
                return;
            }
            // The first tick runs on the caller's thread. Example: DelayClose(3) reports 3, 2, 1
            // about a second apart, then closes about a second after 1.
            onTick?.Invoke(second);
            PostDelay(() => DelayClose(second - 1, onTick), 1000, false);
        }

        protected string GetKeyString(Key key)
        {
            return key == Key.None ? "" : ViewUtils.GetStringByKey(key);
        }

        public void LockScreen()
        {
            new LockScreenDialog { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 拉取支付监控配置，付款时按它检查刷码支付占比(WARNIG_RATIO/ORDER_NUM)
        /// </summary>
        protected void SetPayMonitor()
        {
            var map = Map("shop_id", ShopConfigUtils.Get().GetShop().id);
            HttpRequester.Post<IsOpenPayMonitorResult>(ApiClient.IS_OPEN_PAY_MONITOR, map, data =>
            {
                // On failure or a missing result, the values already stored are left unchanged.
                if (!data.IsSucceed() || data.result == null) return;
                // Any is_monitoring other than "1", null included, counts as off, and off stores 0
                // for both values. Example: "1" with warning_ratio "0.3" stores the parsed 0.3 and
                // the parsed order_num.
                var open = "1".Equals(data.result.is_monitoring);
                LocalData.PutObj(LocalDataKey.WARNIG_RATIO, open ? DecimalUtils.Parse(data.result.warning_ratio) : 0f);
                LocalData.PutObj(LocalDataKey.ORDER_NUM, open ? DecimalUtils.ParseInt(data.result.order_num) : 0);
            });
        }

        protected ParamsMap Map()
        {
            return new ParamsMap();
        }

        protected ParamsMap Map(string key, string value)
        {
            return new ParamsMap().Put(key, value);
        }

        public void RunOnUiThread(Action action)
        {
            TaskManager.RunOnUiThread(action);
        }

        public void PostDelay(Action action, int delay = 50, bool runOnUiThread = true)
        {
            TaskManager.PostDelay(action, delay, runOnUiThread);
        }

        public void AlertDialog(string hint, Action confirm = null, Action cancel = null,
            string confirmText = null, string cancelText = "取消", string title = null)
        {
            var alert = new Ride.view.dialog.AlertDialog(this).SetHint(hint);
            if (confirmText != null) alert.SetText(confirmText, cancelText);
            if (title != null) alert.SetHintV2(title);
            alert.SetClickListener(confirm, cancel).ShowDialog();
        }

        public void HintDialog(string hint, bool isEnableShortcutKeys = true)
        {
            new Ride.view.dialog.HintDialog(this, isEnableShortcutKeys).SetHint(hint).ShowDialog();
        }

        public void ToastWaring(string msg, int secs = 2)
        {
            Toast.Waring(msg, secs);
        }

        public void ToastSuccess(string msg, int secs = 2)
        {
            Toast.Success(msg, secs);
        }

        public void ToastInfo(string msg, int secs = 2)
        {
            Toast.Info(msg, secs);
        }

        public void ToastError(string msg, int secs = 2)
        {
            Toast.Error(msg, secs);
        }
    }
}
