/*
 * Keeps one key-to-action map per owner object and dispatches key presses to it through Handle,
 * which acts only for an owner that is currently registered. The shortcut holders register when a
 * window is attached and unregister when it is detached. A one-second fuse also runs: an unbound
 * letter key blocks every key press, bound or not, until the fuse time passes, and each blocked
 * press pushes that time further out.
 */
using System;
using System.Windows.Input;
using Ride.util;

namespace Ride.module.hotkey {
    public class HotKeyManager {
        private long FusingTime = 0;

        private static HotKeyManager sInstance;

        private readonly Map<object, Map<Key, Action>> mMap;

        private HotKeyManager() {
            mMap = new Map<object, Map<Key, Action>>();
        }

        public static HotKeyManager Get() {
            return sInstance ?? (sInstance = new HotKeyManager());
        }

        /**
         * 快捷键功能开关与快捷键冲突
         */
        public bool Handle(object owner, KeyEventArgs e, bool enableHotKeyFuse = true) {
            // An event that is already handled, or an owner that is not registered, is ignored and
            // the method returns false.
            if (e.Handled || !mMap.ContainsKey(owner)) return false;
            var key = e.Key;
            var m = mMap.Get(owner);
            var containsKey = m != null && m.ContainsKey(key);


            // An unbound Z is swallowed as handled without marking the event;
            // a bound Z runs its action below.
            if (key == Key.Z && !containsKey) return true;

            // 连续快速输入，熔断1秒
            if (enableHotKeyFuse) {
                var current = DateUtils.getTimeStamp();

                // 先限制输入
                if (current < FusingTime) {
                    // 如果连续输入在n秒内，那么就是重置熔断
                    FusingTime = current + 1 * 1000;
                    // The method returns false even though the event is marked handled, so a
                    // caller cannot tell a blocked press from an unbound one.
                    e.Handled = true;
                    return false;
                }

                // 判断是否熔断，非数字输入熔断
                if (!containsKey && key >= Key.A && key <= Key.Z) {
                    FusingTime = current + 1 * 1000;
                    e.Handled = true;
                }
            }

            if (!containsKey) return false;
            // A bound key whose action is null still counts as handled.
            m.Get(key)?.Invoke();
            e.Handled = true;
            return true;
        }

        public void Register(object owner, Map<Key, Action> actions) {
            if (owner == null || actions == null) return;
            // For an owner that is already present, the new map is merged in, with new keys
            // replacing old ones.
            if (mMap.ContainsKey(owner)) {
                mMap.Get(owner).PutAll(actions, KeyAlreadyExistAction.REPLACE);
            }
            else {
                mMap.Put(owner, actions, KeyAlreadyExistAction.REPLACE);
            }
        }

        public void UnRegister(object owner) {
            // Does nothing when the owner is not registered.
            if (mMap.ContainsKey(owner)) mMap.Remove(owner);
        }
    }
}
