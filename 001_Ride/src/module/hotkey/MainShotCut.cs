/*
 * Holds the main window's key bindings as one shared instance stored under KEY_BIND_MAIN, with the
 * same Get, Reset, ClearReset and Attach pattern as the hand-over bindings. Attach gives the
 * instance a main-window dialog and registers one map with HotKeyManager. The map covers dialog
 * actions, preset-product lookups and left-menu entries. Attach then writes the bound keys into
 * the toolbar text and the left menu. Unlike the hand-over class, Save also detaches, so saving
 * bindings turns them off until the next Attach rebuilds the map.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;
using Ride.module.product.model;
using Ride.util;
using Ride.view.control.mainwindow;
using Ride.view.model;
using Ride.view.window;
using Key = System.Windows.Input.Key;

namespace Ride.module.hotkey {
    public class MainShotCut {
        // 支付
        public Key Pay;

        // 挂单
        public Key HangupOrder;

        // 修改数量
        public Key ModifyNum;

        // 改价
        public Key EditNum;

        // 删除商品
        public Key DeletePro;

        // 清空商品
        public Key ClearOrder;

        // 会员登录
        public Key LoginMember;

        // 同步服务器
        public Key UpdateProData;

        // 打印上一单
        public Key PrintLastOrder;

        // 历史订单
        public Key OrderList;

        // 交接班
        public Key Handover;

        // 设置中心
        public Key SettingCenter;

        // 打开钱箱
        public Key OpenCashBox;

        // 退货
        public Key Refund;

        // 会员档案
        public Key MemberInfo;

        // 购物卡
        public Key ShoppingCard;

        // 软件全键盘
        public Key ShortcutKeyTable;

        // 退换商品
        public Key ExchangePro;

        // 核销
        public Key WriteOff = Key.F2;

        // 查价
        public Key QueryPrice;

        // 查询商品价格
        public Key CheckProPrice;

        // 锁屏
        public Key LockScreen;

        // 注册会员
        public Key AddVip;

        public Key EditProDuct;

        // 升级版本
        public Key UpgradeVersion = Key.F12;

        //设置赠品
        public Key SetProIsGift;

        // 设置职员密码
        public Key SetStaffPsw;

        // 会员卡核销
        public Key WriteOffSencondCard;

        // 购物卡核销
        public Key BuySencondCard;

        // 第三方发货
        public Key ThirdPartyLogistics;

        // 快速退款
        public Key QuickRefun;

        // 当前流程
        public Key ProcessStart = Key.F3;

        // 完成收款订单
        public Key ConfirmPayOrder;

        /// <summary>
        /// Shared instance; null until the first Get, then replaced by Reset or ClearReset.
        /// </summary>
        private static MainShotCut sInstance;

        /// <summary>
        /// Excluded from JSON, so the window reference is never written to or read from storage;
        /// only Attach sets it.
        /// </summary>
        [JsonIgnore] public TouchScreenMainWindowDialog Owner;

        public static MainShotCut Get() {
            // Storage is read only on the first call; later calls return the cached instance.
            if (sInstance != null) return sInstance ?? (sInstance = new MainShotCut());
            sInstance =
                JsonUtils.FromJson<MainShotCut>(LocalData.Get("KEY_BIND_MAIN", ""), false);
            // When storage yields nothing usable, Reset installs the defaults and saves them.
            if (sInstance == null) {
                Reset();
            }

            return sInstance ?? (sInstance = new MainShotCut());
        }

        /// <summary>
        /// Save detaches, so a reset made while a window is attached leaves the new defaults
        /// unregistered until Attach runs again.
        /// </summary>
        public static void Reset() {
            sInstance = Def();
            sInstance.Save();
        }

        public static void ClearReset() {
            sInstance = Clear();
            sInstance.Save();
        }

        private static MainShotCut Def() {
            // The defaults bind many plain letter keys, including ConfirmPayOrder on Z. In
            // HotKeyManager.Handle a bound letter runs its action and does not trip the fuse, and
            // a bound Z gets past the early return that swallows an unbound Z.
            var main = new MainShotCut {
                Pay = Key.Add,
                HangupOrder = Key.P, //挂单
                ClearOrder = Key.F11, //清单
                LoginMember = Key.M, //登录会员
                UpdateProData = Key.N, //同步
                PrintLastOrder = Key.Y, //打印上一单
                ModifyNum = Key.Multiply, //修改数量
                EditNum = Key.Q, //改价
                DeletePro = Key.U, //删除商品
                OrderList = Key.V, //历史订单
                Handover = Key.W, //交接班
                SettingCenter = Key.E, //设置中心
                OpenCashBox = Key.X, //打开钱箱
                Refund = Key.A, //退货
                MemberInfo = Key.L, //会员档案
                ShoppingCard = Key.G, //购物卡
                ShortcutKeyTable = Key.F1, //快捷键
                ExchangePro = Key.R, //退换货
                WriteOff = Key.F2, //核销
                QueryPrice = Key.T, //查价
                CheckProPrice = Key.C, //查询商品价格
                LockScreen = Key.B, //锁屏
                AddVip = Key.D,
                EditProDuct = Key.F,
                UpgradeVersion = Key.F12,
                SetProIsGift = Key.H,
                SetStaffPsw = Key.I,
                WriteOffSencondCard = Key.J, // 会员卡核销
                BuySencondCard = Key.K, // 购物卡核销
                ThirdPartyLogistics = Key.O, // 第三方发货
                QuickRefun = Key.S, // 快速退款
                ProcessStart = Key.F3,
                ConfirmPayOrder = Key.Z
            };


            return main;
        }

        private static MainShotCut Clear() {
            // Every binding becomes Key.None, so in Register2HotKey all of them are put into the
            // map under the single key Key.None.
            var main = new MainShotCut {
                Pay = Key.None,
                HangupOrder = Key.None, //挂单
                ClearOrder = Key.None, //清单
                LoginMember = Key.None, //登录会员
                UpdateProData = Key.None, //同步
                PrintLastOrder = Key.None, //打印上一单
                ModifyNum = Key.None, //修改数量
                EditNum = Key.None, //改价
                DeletePro = Key.None, //删除商品
                OrderList = Key.None, //历史订单
                Handover = Key.None, //交接班
                SettingCenter = Key.None, //设置中心
                OpenCashBox = Key.None, //打开钱箱
                Refund = Key.None, //退货
                MemberInfo = Key.None, //会员档案
                ShoppingCard = Key.None, //购物卡
                ShortcutKeyTable = Key.None, //快捷键
                ExchangePro = Key.None, //退换货
                WriteOff = Key.None,
                QueryPrice = Key.None,
                CheckProPrice = Key.None,
                LockScreen = Key.None,
                AddVip = Key.None,
                EditProDuct = Key.None,
                UpgradeVersion = Key.None,
                SetProIsGift = Key.None,
                SetStaffPsw = Key.None,
                WriteOffSencondCard = Key.None, // 会员卡核销
                BuySencondCard = Key.None, // 购物卡核销
                ThirdPartyLogistics = Key.None, //第三方物流
                QuickRefun = Key.None, // 快速退款
                ProcessStart = Key.None,
                ConfirmPayOrder = Key.None
            };
            return main;
        }


        /// <summary>
        /// Private constructor: code outside the class gets instances only through Get.
        /// </summary>
        private MainShotCut() {
        }


        // 保存到本地
        public void Save() {
            LocalData.PutObj("KEY_BIND_MAIN", this);
            // Clearing the owner here means a later Attach with the same window passes the
            // equality check and registers the saved keys again.
            Detach();
        }

        private void Refresh() {
            var w = Owner;
            if (w != null) {
                // Key.Add is shown as +, and every other key uses its enum name.
                w.tbFunction.Text = "收银(" + (Pay == Key.Add ? "+" : Pay.ToString()) + ")";
                w.btnHangup.Content = "挂单(" + HangupOrder + ")";
                w.tvClearOrder.Text = "清空(" + ClearOrder + ")";
                w.tvLastOrder.Text = "上一单(重打" + PrintLastOrder + ")";

                // ItemsSource must be a List<NewMenuItemModel>; the cast throws for any other
                // type.
                var l = (List<NewMenuItemModel>)w.ListViewMenu.ItemsSource;
                // The menu is updated only when it has exactly four entries, which get, in order,
                // the order-list, handover, setting-center and cash-box keys. Menus of any other
                // size keep their current ShortCut values.
                if (l.Count == 4) {
                    l[0].ShortCut = OrderList;
                    l[1].ShortCut = Handover;
                    l[2].ShortCut = SettingCenter;
                    l[3].ShortCut = OpenCashBox;
                    // A List<T> raises no change notifications, so the view is refreshed by hand
                    // to show the new keys.
                    w.ListViewMenu.Items.Refresh();
                }
            }
        }

        public void Attach(TouchScreenMainWindowDialog w) {
            // If the same window is already attached, the current registration is kept unchanged.
            if (Equals(Owner, w)) return;
            Detach();
            Owner = w;
            // Owner must be set first, because Register2HotKey and Refresh do nothing without it.
            Register2HotKey();
            Refresh();
        }

        /// <summary>
        /// Also works with no owner, because UnRegister ignores an instance that is not registered.
        /// </summary>
        public void Detach() {
            Owner = null;
            HotKeyManager.Get().UnRegister(this);
        }

        private void Register2HotKey() {
            if (Owner == null) return;
            var owner = Owner;
            // Every Put passes REPLACE, and the groups go in a fixed order: dialog actions first,
            // then preset products, then left-menu entries. When keys collide, the binding from
            // the later group is the one kept.
            var map = new Map<Key, Action>();
            // 收银
            map.Put(Pay, owner.Pay, KeyAlreadyExistAction.REPLACE);
            // 挂单
            map.Put(HangupOrder, owner.Hangup, KeyAlreadyExistAction.REPLACE);
            // 清单
            map.Put(ClearOrder, owner.ClearOrder, KeyAlreadyExistAction.REPLACE);
            // 登录会员
            map.Put(LoginMember, owner.OnClickMemberContainer, KeyAlreadyExistAction.REPLACE);
            // 更新商品资料
            map.Put(UpdateProData, owner.ShowSyncProDialog, KeyAlreadyExistAction.REPLACE);
            // 打印上一单
            map.Put(PrintLastOrder, owner.PrintLastOrder, KeyAlreadyExistAction.REPLACE);
            // 删除商品
            map.Put(DeletePro, owner.OnClickDeletePro, KeyAlreadyExistAction.REPLACE);
            // 改价
            map.Put(EditNum, owner.OnClickEditNum, KeyAlreadyExistAction.REPLACE);
            // 改变数量
            map.Put(ModifyNum, owner.OnClickSaleNum, KeyAlreadyExistAction.REPLACE);
            // 退货
            map.Put(Refund, owner.Refund, KeyAlreadyExistAction.REPLACE);

            // 会员档案
            map.Put(MemberInfo, owner.MemberInfo, KeyAlreadyExistAction.REPLACE);
            // 购物卡
            map.Put(ShoppingCard, owner.ShoppingCardInfo, KeyAlreadyExistAction.REPLACE);
            // 软件全键盘
            map.Put(ShortcutKeyTable, owner.ShortcutKeyTable, KeyAlreadyExistAction.REPLACE);
            // 退换商品
            map.Put(ExchangePro, owner.ExchangePro, KeyAlreadyExistAction.REPLACE);
            // 查价
            map.Put(QueryPrice, owner.SearchPrice, KeyAlreadyExistAction.REPLACE);
            // 查询商品价格
            map.Put(CheckProPrice, owner.CheckProPrice, KeyAlreadyExistAction.REPLACE);
            // 锁屏
            map.Put(LockScreen, owner.LockScreen, KeyAlreadyExistAction.REPLACE);
            // 注册会员
            map.Put(AddVip, owner.AddNewMember, KeyAlreadyExistAction.REPLACE);
            // 修改商品资料
            map.Put(EditProDuct, owner.EditProduct, KeyAlreadyExistAction.REPLACE);
            // 升级版本
            map.Put(UpgradeVersion, owner.UpgradeVersion, KeyAlreadyExistAction.REPLACE);
            // 设置赠品
            map.Put(SetProIsGift, owner.SetProIsGiftPro, KeyAlreadyExistAction.REPLACE);
            // 设置职员密码
            map.Put(SetStaffPsw, owner.SetStaffPsw, KeyAlreadyExistAction.REPLACE);
            // 会员卡核销
            map.Put(WriteOffSencondCard, owner.WriteOffSencondCard, KeyAlreadyExistAction.REPLACE);
            // 购物卡核销
            map.Put(BuySencondCard, owner.BuySencondCard, KeyAlreadyExistAction.REPLACE);
            // 第三方发货
            map.Put(ThirdPartyLogistics, owner.ThirdPartyLogistics, KeyAlreadyExistAction.REPLACE);
            // 核销
            map.Put(WriteOff, owner.WriteOff, KeyAlreadyExistAction.REPLACE);
            // 快速退货
            map.Put(QuickRefun, owner.QuickRefun, KeyAlreadyExistAction.REPLACE);
            // 当前流程
            map.Put(ProcessStart, owner.ProcessStart, KeyAlreadyExistAction.REPLACE);
            // 一键完成订单
            map.Put(ConfirmPayOrder, owner.ConfirmPayOrder, KeyAlreadyExistAction.REPLACE);
            // 预设商品

            var list = JsonUtils.FromJson<List<PresetProduct>>(LocalData.Get("SET_PRESET_PRODUCT", ""), false) ??
                       new List<PresetProduct>();

            // Preset products are read again from SET_PRESET_PRODUCT on each registration, and an
            // unreadable value gives an empty list. Each preset's shortcut looks up its bar code
            // on the owner. The foreach variable is fresh on each pass, so each lambda keeps its
            // own preset.
            foreach (var prePro in list) {
                map.Put(prePro.shortcut, () => { owner.FindProByCode(prePro.bar_code, true); },
                    KeyAlreadyExistAction.REPLACE);
            }

            //左侧bar相关
            // 订单查询
            map.Put(OrderList, (() => { owner.OnClickNewMenu("历史订单"); }),
                KeyAlreadyExistAction.REPLACE);
            // 交接班
            map.Put(Handover, (() => { owner.OnClickNewMenu("交接班"); }),
                KeyAlreadyExistAction.REPLACE);
            // 设置中心
            map.Put(SettingCenter, (() => { owner.OnClickNewMenu("设置中心"); }),
                KeyAlreadyExistAction.REPLACE);
            //打开钱箱
            map.Put(OpenCashBox, (() => { owner.OnClickNewMenu("开钱箱"); }),
                KeyAlreadyExistAction.REPLACE);
            // Attach has already detached this instance, so Register stores this map as a new
            // entry and does not merge it into an old one.
            HotKeyManager.Get().Register(this, map);
        }
    }
}
