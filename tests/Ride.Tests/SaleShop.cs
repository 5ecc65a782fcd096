using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ride.module.database.dbhelper;
using Ride.module.promotion.promotionplan;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;

namespace Ride.Tests
{
    /// <summary>
    /// A shop ready to sell, set up through the code's own save/replace calls: shop, config and
    /// cashier in ShopConfigUtils, default settings, no promotion plans, online, and a product pool
    /// filled by LoadProListTask from a local server.
    /// </summary>
    internal static class SaleShop
    {
        public static Product Cola() => new Product
        {
            proid = "101", no = "A101", name = "可乐", cn_py = "KL", bar_code = "6901234567892", type = "普通",
            cate_id = "1", unit_name = "瓶", price = "3.50", cost_price = "2.00", stock_sum = "50"
        };

        public static Product Chips() => new Product
        {
            proid = "102", no = "A102", name = "薯片", cn_py = "SP", bar_code = "6909876543212", type = "普通",
            cate_id = "1", unit_name = "袋", price = "6.00", cost_price = "4.00", stock_sum = "20"
        };

        /// <summary>Weighed goods; the scale prints its 7-character PLU code into 13/18-digit codes.</summary>
        public static Product Apple() => new Product
        {
            proid = "201", no = "A201", name = "苹果", cn_py = "PG", bar_code = "2000001", type = "散称",
            cate_id = "2", unit_name = "kg", price = "15.00", cost_price = "8.00", stock_sum = "100"
        };

        public static void Open(params Product[] products)
        {
            LogIn();
            ShopConfigUtils.Get().saveShop(new Shop { id = ShopId, name = "测试小店" });
            ShopConfigUtils.Get().saveShopConfig(new ShopConf());
            PromotionUtils.get().replace(new List<PromotionPlan>());
            Ride.@global.Global.sOfflineMode = false;

            ProPool.SetEmpty();
            Load(products.Length > 0 ? products : new[] { Cola(), Chips(), Apple() });
        }

        /// <summary>
        /// Deletes the ini file util/Config.cs keeps its settings in (under Mono, that name in the
        /// current directory) and the shop's database (BaseDBHelper's file for the shop id).
        /// </summary>
        public static void Fresh(string shopId)
        {
            File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\lorsalia_pos_config.ini");
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database", shopId + "_brabera_local.db"));
        }

        private static int shops;
        public static string ShopId { get; private set; }

        /// <summary>
        /// A new shop from its own ini file and database, set up as LoginTask does (LocalData.Init with
        /// the shop id, then the saves): the logged-in cashier and an empty config list, and nothing
        /// else. BaseDBHelper keeps a database open for the whole run, so each call takes the next shop id.
        /// </summary>
        public static void LogIn()
        {
            ShopId = (9000 + ++shops).ToString();
            Fresh(ShopId);
            // The shop id before the stores go: a store that a background task of an earlier test
            // opens from here on makes its table in this shop's database, not in the one of no shop.
            Config.set("SHOP_ID", ShopId, "app");
            DaoManager.SetEmpty();
            ShopConfigUtils.SetEmpty();
            GlobalSetting.SetEmpty();
            LocalData.Init(ShopId);
            ShopConfigUtils.Get().saveStaffInfo(new Staff { id = "9", no = "1001", name = "收银员甲" });
            ShopConfigUtils.Get().SaveShopConfigList(new ShopConfigList());
        }

        /// <summary>Waits (bounded) for what the code writes on its background tasks.</summary>
        public static bool Eventually(Func<bool> done, int timeoutMs = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!done())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Runs the product load against a local server that lists these products.</summary>
        public static void Load(IEnumerable<Product> proList)
        {
            var list = JsonUtils.ToJson(proList);
            using (var server = new LocalServer((path, form) =>
            {
                switch (path)
                {
                    case "/api/Product/getCurrVersion":
                        return "{\"errcode\":\"0\",\"result\":{\"latest_version_id\":\"7\",\"update_time\":\"1700000000\"}}";
                    case "/api/Product/getProductList":
                        return "{\"errcode\":\"0\",\"result\":{\"current_page\":1,\"last_page\":1,\"data\":" + list + "}}";
                }
                return "{\"errcode\":\"0\",\"result\":{\"current_page\":1,\"last_page\":1,\"data\":[]}}";
            }))
            {
                new LoadProListTask().setIsActive(false).setForceOnlineLoad(false).setProcessCallback(true).Exec();
            }
        }
    }
}
