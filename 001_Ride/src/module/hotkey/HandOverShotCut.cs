/*
 * Holds the hand-over dialog's key bindings as one shared instance, loaded from local storage
 * under KEY_BIND_HAND_OVER on the first Get and written back by Save, Reset and ClearReset. Attach
 * gives the instance a dialog: it drops any earlier registration, builds a key-to-action map that
 * calls the dialog's methods, registers the map with HotKeyManager, and writes the bound keys into
 * the button and label text. Detach clears the owner and removes the registration, so
 * HotKeyManager.Handle no longer finds a map for this instance.
 */
using System;
using Newtonsoft.Json;
using Ride.util;
using Ride.view.dialog;
using Key = System.Windows.Input.Key;

namespace Ride.module.hotkey {
    public class HandOverShotCut {
        // 交接班并退出
        public Key Logout;

        // 关闭
        public Key Exit;

        // 交接班历史
        public Key ShowHistory = Key.F3;

        // 计算器
        public Key ShowCalc = Key.F4;

        // 修改密码
        public Key RedactPsw = Key.F5;


        /// <summary>
        /// Shared instance; null until the first Get, then replaced whole by Reset or ClearReset.
        /// </summary>
        private static HandOverShotCut sInstance;

        [JsonIgnore] public HandoverDialog Owner;

        public static HandOverShotCut Get() {
            // After the first call the cached instance is returned and storage is not read again.
            if (sInstance != null) return sInstance ?? (sInstance = new HandOverShotCut());
            sInstance = JsonUtils.FromJson<HandOverShotCut>(LocalData.Get("KEY_BIND_HAND_OVER", ""), false);
            // When storage yields nothing usable, Reset installs the defaults and persists them,
            // so the next start reads them back.
            if (sInstance == null) {
                Reset();
            }

            return sInstance ?? (sInstance = new HandOverShotCut());
        }

        /// <summary>
        /// Every binding becomes Key.None, so in Register2HotKey all five bindings go into the map
        /// under the same key, Key.None.
        /// </summary>
        public static void ClearReset() {
            sInstance = Clear();
            sInstance.Save();
        }

        public static void Reset() {
            sInstance = Def();
            sInstance.Save();
        }

        private static HandOverShotCut Clear() {
            var t = new HandOverShotCut {
                Logout = Key.None,
                Exit = Key.None,
                ShowHistory = Key.None,
                ShowCalc = Key.None,
                RedactPsw = Key.None
            };
            return t;
        }

        private static HandOverShotCut Def() {
            var t = new HandOverShotCut {
                Logout = Key.F1,
                Exit = Key.Escape,
                ShowHistory = Key.F3,
                ShowCalc = Key.F4,
                RedactPsw = Key.F5
            };
            return t;
        }

        /// <summary>
        /// Private constructor: code outside the class gets instances only through Get.
        /// </summary>
        private HandOverShotCut() {
        }

        // 保存到本地
        public void Save() {
            LocalData.PutObj("KEY_BIND_HAND_OVER", this);
        }

        public void Attach(HandoverDialog w) {
            // Attaching the dialog that is already attached does nothing, so the map is not
            // rebuilt.
            if (Equals(Owner, w)) return;
            Detach();
            Owner = w;
            // Owner must be set before this call, because Register2HotKey and Refresh both return
            // early on a null owner.
            Register2HotKey();
            Refresh();
        }

        public void Detach() {
            Owner = null;
            HotKeyManager.Get().UnRegister(this);
        }

        private void Refresh() {
            var w = Owner;
            if (w == null) return;
            // Escape is shown as Esc, and any other key uses its enum name; for example, F1 shows
            // as F1.
            var exitKey = Exit == Key.Escape ? "Esc" : Exit.ToString();
            w.btnExit.Content = "直接退出(" + exitKey + ")";
            w.btnLogout.Content = "交接班并退出(" + Logout + ")";
        }

        // 快捷键注册
        private void Register2HotKey() {
            if (Owner == null) return;
            var owner = Owner;
            var map = new Map<Key, Action>();
            // 退出
            map.Put(Exit, owner.Exit, KeyAlreadyExistAction.REPLACE);
            // 交接班并退出
            map.Put(Logout, owner.Logout, KeyAlreadyExistAction.REPLACE);

            map.Put(ShowHistory, owner.ShowHandoverHistoryList, KeyAlreadyExistAction.REPLACE);

            map.Put(ShowCalc, owner.ShowCalc, KeyAlreadyExistAction.REPLACE);

            map.Put(RedactPsw, owner.RedactPsw, KeyAlreadyExistAction.REPLACE);

            // Attach has already unregistered this instance, so Register stores this map as a new
            // entry and does not merge it into an old one.
            HotKeyManager.Get().Register(this, map);

            owner.tbHandover.Text = "交接班历史记录(" + ShowHistory + ")";
        }
    }
}
