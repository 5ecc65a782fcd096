/*
 * Base for hot-key setting pages. Focus events record which bind box is active. OnPreviewKeyDown
 * then either binds the pressed key to that box or, with no box focused, hands the key to
 * HotKeyManager for this control. Subclasses fill the three lists, and the Check*AlreadyExits
 * helpers compare a new key against one list and restore the box's previous key on a clash.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ride.module.hotkey;

namespace Ride.view.control.settingwindow.keyset
{
    /// <summary>
    /// 快捷键设置基类：焦点所在的 BindKeyControl 接收按下的键；
    /// 三组列表(主界面、收银、交接班)各自查重。
    /// </summary>
    public abstract class BaseHotKeySettingControl : BaseUserControl
    {
        protected List<BindKeyControl> mListMainAllBindControl;
        protected List<BindKeyControl> mListPayAllBindControl;
        protected List<BindKeyControl> mListHandAllBindControl;

        /// <summary>
        /// 当前有焦点的绑键框
        /// </summary>
        private BindKeyControl mCurBindKeyControl;

        protected abstract void Reset();

        protected void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // A sender that is not a BindKeyControl gives null, so keys then go to hot-key
            // handling instead of binding.
            mCurBindKeyControl = sender as BindKeyControl;
        }

        protected void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Only the box currently recorded is cleared, so a LostFocus from some other box
            // leaves the current one in place.
            if (sender == mCurBindKeyControl) mCurBindKeyControl = null;
        }

        /// <summary>
        /// 有绑键框获得焦点时按键用于绑定，否则交给本控件注册的快捷键
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // A key already marked handled, for example by an ancestor's preview handler, is
            // neither bound nor dispatched.
            if (e.Handled) return;
            if (mCurBindKeyControl == null)
            {
                HotKeyManager.Get().Handle(this, e);
                return;
            }
            // Rejected keys stay unhandled, so Esc still bubbles to the window; the focused box
            // keeps its old key.
            if (!CheckKeyEnable(e)) return;
            // Marking the preview handled stops the bubbling KeyDown, so BaseWindow.OnKeyDown,
            // which returns on Handled, does not also fire a hot key for the key being bound.
            e.Handled = true;
            mCurBindKeyControl.BindKey(e.Key);
        }

        /// <summary>
        /// 该键能否作为快捷键；Esc 不绑定，留给窗口关闭
        /// </summary>
        protected virtual bool CheckKeyEnable(KeyEventArgs e)
        {
            var key = e.Key;
            switch (key)
            {
                case Key.Escape:
                    return false;
                // 数字键用于输入金额、条码
                case >= Key.D0 and <= Key.D9:
                case >= Key.NumPad0 and <= Key.NumPad9:
                case Key.Back:
                    Toast.Waring($"不能将{key}作为快捷键");
                    return false;
            }
            return true;
        }

        protected bool CheckMainAlreadyExits(Key originKey, Key key, BindKeyControl control)
        {
            return CheckAlreadyExits(mListMainAllBindControl, originKey, key, control);
        }

        protected bool CheckPayAlreadyExits(Key originKey, Key key, BindKeyControl control)
        {
            return CheckAlreadyExits(mListPayAllBindControl, originKey, key, control);
        }

        protected bool CheckHandAlreadyExits(Key originKey, Key key, BindKeyControl control)
        {
            return CheckAlreadyExits(mListHandAllBindControl, originKey, key, control);
        }

        /// <summary>
        /// 同组内已有其他功能用了该键时提示并还原为原来的键
        /// </summary>
        private bool CheckAlreadyExits(List<BindKeyControl> list, Key originKey, Key key, BindKeyControl control)
        {
            // Key.None marks an unbound entry and never counts as a clash; a null list has nothing
            // to compare.
            if (key == Key.None || list == null) return false;
            foreach (var item in list)
            {
                // The box being edited is skipped by reference, because BindKey has already set
                // its CurKey to the new key. Example: box A binds F2 while box B holds F2; the
                // loop reaches B, warns, and resets A to originKey, returning true.
                if (item == control || item.CurKey != key) continue;
                Toast.Waring($"快捷键{key}已被其他功能使用");
                control.ReplaceKey(originKey);
                return true;
            }
            return false;
        }
    }
}
