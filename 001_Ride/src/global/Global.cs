using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.net.RestCsharp;
using Ride.view.model;

namespace Ride.@global
{
    /// <summary>
    /// State shared by the whole program for the current session, read and written as static fields.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Set by the login window: true when the cashier entered without the server.
        /// </summary>
        public static bool sOfflineMode;

        /// <summary>
        /// Receipt printers take Chinese text as GBK bytes, two bytes (two columns) per character.
        /// </summary>
        public static readonly Encoding TICKET_ENCODING = Encoding.GetEncoding("GBK");

        /// <summary>
        /// Summary of the last finished order, for reprinting and the order info bar.
        /// </summary>
        public static LastOrderModel sLastOrderModel;

        /// <summary>
        /// The domain pool in use: main host plus the spare ones.
        /// </summary>
        public static GetDomainNameInfo mDomainNameInfo = new GetDomainNameInfo();

        /// <summary>
        /// Inactive domains already tried as main host since the pool was last reset.
        /// </summary>
        public static List<HttpRequestInfo> mIsUsedNotActiveHttpRequest = new List<HttpRequestInfo>();

        /// <summary>
        /// Pay buttons shown before the shop's own pay methods, each with its hotkey from PayShotCut.
        /// A new list of new items on each call, so selection flags never leak between windows.
        /// </summary>
        public static List<PayItemModel> getDefaultPayItemList()
        {
            PayShotCut shotCut = PayShotCut.Get();
            return new List<PayItemModel>
            {
                new PayItemModel("现金支付", shotCut.CashPay),
                new PayItemModel("银行卡", shotCut.BankCardPay),
                new PayItemModel("刷码支付", shotCut.MicroPay),
                new PayItemModel("余额支付", shotCut.WalletPay),
                new PayItemModel("购物卡", shotCut.ShoppingCardPay),
                new PayItemModel("积分支付", shotCut.PaymentCodePay)
            };
        }

        /// <summary>
        /// Pay buttons for selling a count card: the first four defaults (cash, bank card, scanned
        /// code and member balance).
        /// </summary>
        public static List<PayItemModel> getDefaultPayItemListV2()
        {
            return getDefaultPayItemList().GetRange(0, 4);
        }

        /// <summary>
        /// Items of the left menu bar; these names are the ones the main window's hotkeys pass to it.
        /// </summary>
        public static List<MenuItemModel> GetQuickMenuList()
        {
            return new List<MenuItemModel>
            {
                new MenuItemModel { Name = "历史订单" },
                new MenuItemModel { Name = "交接班" },
                new MenuItemModel { Name = "设置中心" },
                new MenuItemModel { Name = "开钱箱" }
            };
        }

        /// <summary>
        /// Items of the full menu, one per action QuickMenuEventHandler carries out. An item takes the
        /// main screen's hotkey for the same action, if it has one.
        /// </summary>
        public static List<MenuItemModel> GetMenuList()
        {
            MainShotCut shotCut = MainShotCut.Get();
            return new List<MenuItemModel>
            {
                new MenuItemModel { Name = "历史订单", ShortCut = shotCut.OrderList },
                new MenuItemModel { Name = "交接班", ShortCut = shotCut.Handover },
                new MenuItemModel { Name = "设置中心", ShortCut = shotCut.SettingCenter },
                new MenuItemModel { Name = "开钱箱", ShortCut = shotCut.OpenCashBox },
                new MenuItemModel { Name = "快速退款", ShortCut = shotCut.QuickRefun },
                new MenuItemModel { Name = "收款待确认单", ShortCut = shotCut.ConfirmPayOrder },
                new MenuItemModel { Name = "聚合接单", ShortCut = shotCut.ThirdPartyLogistics },
                new MenuItemModel { Name = "次卡销售", ShortCut = shotCut.BuySencondCard },
                new MenuItemModel { Name = "次卡核销", ShortCut = shotCut.WriteOffSencondCard },
                new MenuItemModel { Name = "检查更新", ShortCut = shotCut.UpgradeVersion },
                new MenuItemModel { Name = "会员管理", ShortCut = Key.None },
                new MenuItemModel { Name = "库存管理", ShortCut = Key.None },
                new MenuItemModel { Name = "新增商品", ShortCut = Key.None },
                new MenuItemModel { Name = "积分兑换商品", ShortCut = Key.None },
                new MenuItemModel { Name = "价签打印", ShortCut = Key.None },
                new MenuItemModel { Name = "价签模版", ShortCut = Key.None },
                new MenuItemModel { Name = "条码秤", ShortCut = Key.None }
            };
        }
    }
}
