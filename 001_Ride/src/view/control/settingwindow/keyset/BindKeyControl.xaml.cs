/*
 * Shows one bound key and reports changes. BindKey records the old key, displays the new one, then
 * calls KeyBindListener with both, so a listener can undo the change through ReplaceKey without
 * triggering itself again.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.Resources;

namespace Ride.view.control.settingwindow.keyset
{
    /// <summary>
    /// 绑键框：显示当前键，获得焦点后由 BaseHotKeySettingControl 交给它新按下的键
    /// </summary>
    public partial class BindKeyControl : UserControl
    {
        /// <summary>
        /// (原来的键, 新键)
        /// </summary>
        public Action<Key, Key> KeyBindListener;

        public Key CurKey { get; private set; } = Key.None;

        public BindKeyControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 只替换显示的键，不通知
        /// </summary>
        public void ReplaceKey(Key key)
        {
            CurKey = key;
            tvKey.Text = ViewUtils.GetStringByKey(key);
        }

        public void BindKey(Key key)
        {
            // originKey must be read before ReplaceKey overwrites CurKey, or the listener would
            // receive the new key twice.
            var originKey = CurKey;
            ReplaceKey(key);
            KeyBindListener?.Invoke(originKey, key);
        }
    }
}
