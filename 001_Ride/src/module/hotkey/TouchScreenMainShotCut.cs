/*
 * Keeps the touch-screen main window's hotkey bindings as one shared instance, stored as JSON
 * under KEY_BIND_TOUCHMAIN and rebuilt from defaults when the stored value deserializes to null.
 * Attach ties the instance to a window, reloads the preset-product list and registers a
 * key-to-action map with HotKeyManager under this instance; Detach clears the window and
 * unregisters it. Save persists and then detaches, so after changing bindings a caller must Attach
 * again for them to take effect. Each map combines the window-action fields, one entry per preset
 * product shortcut and four menu shortcuts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;
using Ride.module.product.model;
using Ride.util;
using Ride.view.window;

namespace Ride.module.hotkey
{
    public class TouchScreenMainShotCut
    {

        /// <summary>
        /// Fields without an initializer start as Key.None, the enum's zero value; only WriteOff
        /// (F2) and ProcessStart (F3) have initializers.
        /// </summary>
        public Key Pay;

        /// <summary>
        /// 挂单
        /// </summary>
        public Key HangupOrder;

        /// <summary>
        /// 修改数量
        /// </summary>
        public Key ModifyNum;

        /// <summary>
        /// 修改售价
        /// </summary>
        public Key EditNum;

        /// <summary>
        /// 删除商品
        /// </summary>
        public Key DeletePro;

        public Key ClearOrder;

        /// <summary>
        /// 登录会员
        /// </summary>
        public Key LoginMember;

        /// <summary>
        /// 获取最新商品资料
        /// </summary>
        public Key UpdateProData;

        /// <summary>
        /// 打印最后一单
        /// </summary>
        public Key PrintLastOrder;

        /// <summary>
        /// 订单列表
        /// </summary>
        public Key OrderList;

        /// <summary>
        /// 交班
        /// </summary>
        public Key Handover;

        /// <summary>
        /// 设置中心
        /// </summary>
        public Key SettingCenter;

        /// <summary>
        /// 打开钱箱
        /// </summary>
        public Key OpenCashBox;

        /// <summary>
        /// 退货
        /// </summary>
        public Key Refund;

        /// <summary>
        /// 会员信息
        /// </summary>
        public Key MemberInfo;

        /// <summary>
        /// 购物卡
        /// </summary>
        public Key ShoppingCard;

        /// <summary>
        /// 快捷键一览
        /// </summary>
        public Key ShortcutKeyTable;

        /// <summary>
        /// 商品库搜索价格
        /// </summary>
        public Key QueryPrice;

        /// <summary>
        /// 商品检查价格
        /// </summary>
        public Key CheckProPrice;

        /// <summary>
        /// 锁屏
        /// </summary>
        public Key LockScreen;

        /// <summary>
        /// 新增会员
        /// </summary>
        public Key AddVip;

        /// <summary>
        /// 编辑商品
        /// </summary>
        public Key EditProDuct;

        /// <summary>
        /// 软件更新
        /// </summary>
        public Key UpgradeVersion;

        /// <summary>
        /// 设置赠品
        /// </summary>
        public Key SetProIsGift;

        /// <summary>
        /// 修改员工密码
        /// </summary>
        public Key SetStaffPsw;

        /// <summary>
        /// 核销次卡
        /// </summary>
        public Key WriteOffSencondCard;

        /// <summary>
        /// 购买次卡
        /// </summary>
        public Key BuySencondCard;

        /// <summary>
        /// 第三方物流
        /// </summary>
        public Key ThirdPartyLogistics;

        public Key WriteOffInMain;

        /// <summary>
        /// 核销优惠券
        /// </summary>
        public Key WriteOff = Key.F2;

        /// <summary>
        /// 流程卡
        /// </summary>
        public Key ProcessStart = Key.F3;

        /// <summary>
        /// 确认支付单
        /// </summary>
        public Key ConfirmPayOrder;

        /// <summary>
        /// 换货
        /// </summary>
        public Key ExchangePro;

        /// <summary>
        /// 快速退款
        /// </summary>
        public Key QuickRefun;
        /// <summary>
        /// Shared instance handed out by Get; Reset and ClearReset replace it.
        /// </summary>
        private static TouchScreenMainShotCut sInstance;

        /// <summary>
        /// JsonIgnore keeps the window out of the saved JSON; only Attach sets it and Detach clears
        /// it, and Register2HotKey does nothing while it is null.
        /// </summary>
        [JsonIgnore]
        public TouchScreenMainWindowDialog Owner = null;

        /// <summary>
        /// Static, so it is shared by all instances rather than held per binding set;
        /// SetPreSetProduct replaces it each time it runs.
        /// </summary>
        public static List<PresetProduct> preProList;

        private TouchScreenMainShotCut() {
        }
        
        /// <summary>
        /// Loads or creates the bindings only; nothing is registered until Attach is called with a
        /// window. Once loaded, storage is not read again.
        /// </summary>
        public static TouchScreenMainShotCut Get() {
            if (sInstance != null) return sInstance ?? (sInstance = new TouchScreenMainShotCut());
            sInstance = JsonUtils.FromJson<TouchScreenMainShotCut>(LocalData.Get("KEY_BIND_TOUCHMAIN"));
            if (sInstance == null) Reset();

            return sInstance ?? (sInstance = new TouchScreenMainShotCut());
        }

        /// <summary>
        /// Installs the defaults and saves; because Save detaches the new instance, its hotkeys
        /// stay inactive until Attach is called on it.
        /// </summary>
        public static void Reset() {
            sInstance = Def();
            sInstance.Save();
        }

        public static void ClearReset() {
            sInstance = Clear();
            sInstance.Save();
        }

        /// <summary>
        /// Binds every action used by Register2HotKey to a distinct key, numeric-keypad plus for
        /// Pay and keypad multiply for ModifyNum; WriteOff keeps its F2 initializer and
        /// WriteOffInMain stays Key.None.
        /// </summary>
        private static TouchScreenMainShotCut Def() {
            var touchScreenMainShotCut = new TouchScreenMainShotCut() {
                Pay = Key.Add,
                HangupOrder = Key.P,
                ClearOrder = Key.F11,
                LoginMember = Key.M,
                UpdateProData = Key.N,
                PrintLastOrder = Key.Y,
                ModifyNum = Key.Multiply,
                EditNum = Key.Q,
                DeletePro = Key.U,
                OrderList = Key.V,
                Handover = Key.W,
                SettingCenter = Key.E,
                OpenCashBox = Key.X,
                Refund = Key.A,
                MemberInfo = Key.L,
                ShoppingCard = Key.G,
                ShortcutKeyTable = Key.F1,
                QueryPrice = Key.T,
                CheckProPrice = Key.C,
                LockScreen = Key.B,
                AddVip = Key.D,
                UpgradeVersion = Key.F12,
                ExchangePro = Key.R,
                EditProDuct = Key.F,
                SetProIsGift = Key.H,
                SetStaffPsw = Key.I,
                ProcessStart = Key.F3,
                WriteOffSencondCard = Key.J,
                BuySencondCard = Key.K,
                ThirdPartyLogistics = Key.O,
                QuickRefun = Key.S,
                ConfirmPayOrder = Key.Z
            };
            return touchScreenMainShotCut;
        }

        /// <summary>
        /// Unbinds every action key that Register2HotKey reads; preset product shortcuts come from
        /// SET_PRESET_PRODUCT and are not touched.
        /// </summary>
        private static TouchScreenMainShotCut Clear() {
            var touchScreenMainShotCut = new TouchScreenMainShotCut() {
                Pay = Key.None,
                HangupOrder = Key.None,
                ClearOrder = Key.None,
                LoginMember = Key.None,
                UpdateProData = Key.None,
                PrintLastOrder = Key.None,
                ModifyNum = Key.None,
                EditNum = Key.None,
                DeletePro = Key.None,
                OrderList = Key.None,
                Handover = Key.None,
                SettingCenter = Key.None,
                OpenCashBox = Key.None,
                Refund = Key.None,
                MemberInfo = Key.None,
                ShoppingCard = Key.None,
                ShortcutKeyTable = Key.None,
                ExchangePro = Key.None,
                WriteOff = Key.None,
                QueryPrice = Key.None,
                CheckProPrice = Key.None,
                LockScreen = Key.None,
                AddVip = Key.None,
                EditProDuct = Key.None,
                UpgradeVersion = Key.None,
                SetProIsGift = Key.None,
                SetStaffPsw = Key.None,
                WriteOffSencondCard = Key.None,
                BuySencondCard = Key.None,
                ThirdPartyLogistics = Key.None,
                QuickRefun = Key.None,
                ProcessStart = Key.None,
                ConfirmPayOrder = Key.None
            };
            return touchScreenMainShotCut;
        }

        /// <summary>
        /// Persists and then detaches. Detach acts only on this instance, so a different instance
        /// attached earlier stays registered under its own key.
        /// </summary>
        public void Save() {
            LocalData.PutObj("KEY_BIND_TOUCHMAIN", this);
            Detach();
        }

        /// <summary>
        /// Re-attaching the window already held returns at once, without reloading presets.
        /// Otherwise the previous registration is dropped first. Attaching null to an attached
        /// instance leaves it detached, since Register2HotKey then finds Owner null.
        /// </summary>
        public void Attach(TouchScreenMainWindowDialog w) {
            if (Equals(Owner, w)) return;
            Detach();
            Owner = w;
            SetPreSetProduct();
            Register2HotKey();
        }

        /// <summary>
        /// Owner is cleared before unregistering, so any Register2HotKey call made afterwards
        /// returns without registering.
        /// </summary>
        public void Detach() {
            Owner = null;
            HotKeyManager.Get().UnRegister(this);
        }

        /// <summary>
        /// A null result becomes an empty list, so the preset loop in Register2HotKey always has a
        /// list. Called from Attach, whose own Register2HotKey call then runs a second time; each
        /// run unregisters first, so the second map takes the place of the first.
        /// </summary>
        public void SetPreSetProduct() {
            preProList = JsonUtils.FromJson<List<PresetProduct>>(LocalData.Get("SET_PRESET_PRODUCT")) ?? new List<PresetProduct>();
            Register2HotKey();
        }

        /// <summary>
        /// Builds a fresh map from the current field values on every call, so bindings changed
        /// since the last registration take effect here.
        /// </summary>
        private void Register2HotKey() {
            if (Owner == null) return;
            TouchScreenMainWindowDialog w = Owner;
            var keyMapping = new Map<Key, Action>();
            // Handlers are taken as method groups on the window held in w, so the registered map
            // keeps pointing at that window even if Owner changes later.
            keyMapping.Put(Pay, w.Pay, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(HangupOrder, w.Hangup, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ClearOrder, w.ClearOrder, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(LoginMember, w.OnClickMemberContainer, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(UpdateProData, w.ShowSyncProDialog, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(PrintLastOrder, w.PrintLastOrder, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(DeletePro, w.OnClickDeletePro, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(EditNum, w.OnClickEditNum, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ModifyNum, w.OnClickSaleNum, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(Refund, w.Refund, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(MemberInfo, w.MemberInfo, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ShoppingCard, w.ShoppingCardInfo, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ShortcutKeyTable, w.ShortcutKeyTable, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(QueryPrice, w.SearchPrice, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(CheckProPrice, w.CheckProPrice, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(LockScreen, w.LockScreen, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(AddVip, w.AddNewMember, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(UpgradeVersion, w.UpgradeVersion, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(SetProIsGift, w.SetProIsGiftPro, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(SetStaffPsw, w.SetStaffPsw, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ProcessStart, w.ProcessStart, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(WriteOffSencondCard, w.WriteOffSencondCard, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ExchangePro, w.ExchangePro, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(BuySencondCard, w.BuySencondCard, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ThirdPartyLogistics, w.ThirdPartyLogistics, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(EditProDuct, w.EditProduct, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(WriteOff, w.WriteOff, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(QuickRefun, w.QuickRefun, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(ConfirmPayOrder, w.ConfirmPayOrder, KeyAlreadyExistAction.REPLACE);

            // Since C# 5 the foreach variable is fresh for each iteration, so each lambda uses its
            // own product's bar code rather than the last product's.
            foreach (PresetProduct prePro in preProList)
            {
                keyMapping.Put(prePro.shortcut, () =>
                {
                    w.FindProByCode(prePro.bar_code,true);
                }, KeyAlreadyExistAction.REPLACE);
            }
            // These four pass a menu title string to OnClickNewMenu instead of calling a dedicated
            // handler.
            keyMapping.Put(OrderList, () => { w.OnClickNewMenu("历史订单"); }, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(Handover, () => { w.OnClickNewMenu("交接班"); }, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(SettingCenter, () => { w.OnClickNewMenu("设置中心"); }, KeyAlreadyExistAction.REPLACE);
            keyMapping.Put(OpenCashBox, () => { w.OnClickNewMenu("开钱箱"); }, KeyAlreadyExistAction.REPLACE);

            // Registration is keyed by this instance, and Detach unregisters by the same key. The
            // old set is dropped first, since HotKeyManager merges a repeat registration.
            HotKeyManager.Get().UnRegister(this);
            HotKeyManager.Get().Register(this, keyMapping);
        }
    }
}
