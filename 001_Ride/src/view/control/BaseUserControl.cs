/*
 * Base for fragments and panels in the settings and main screens. OnInitialized calls InitData
 * before InitView, so state is loaded before the view is built. Loaded and Unloaded keep isClosed
 * in step with whether the control is in the visual tree. The rest forwards to TaskManager and the
 * alert dialog with the same call shapes as BaseWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ride.module.runnable;
using Ride.util;

namespace Ride.view.control
{
    /// <summary>
    /// 片段/栏基类：InitializeComponent 结束时依次调用 InitData、InitView；
    /// 不在界面树上(已卸载)时 isClosed 为 true。
    /// </summary>
    public abstract class BaseUserControl : UserControl
    {
        public bool isClosed = false;

        protected BaseUserControl()
        {
            // These handlers are attached in the base constructor, before a subclass runs
            // InitializeComponent, so every instance tracks load state; a control loaded again
            // after Unloaded reads false again.
            Loaded += (sender, args) => isClosed = false;
            Unloaded += (sender, args) => isClosed = true;
        }

        protected virtual void InitData()
        {
        }

        protected virtual void InitView()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitData();
            InitView();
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
            // Unlike BaseWindow, which passes itself, the owner here is the window that hosts this
            // control, found with Window.GetWindow.
            var alert = new Ride.view.dialog.AlertDialog(Window.GetWindow(this)).SetHint(hint);
            if (confirmText != null) alert.SetText(confirmText, cancelText);
            if (title != null) alert.SetHintV2(title);
            alert.SetClickListener(confirm, cancel).ShowDialog();
        }
    }
}
