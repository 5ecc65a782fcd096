using System;
using System.Collections.Generic;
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
            Saved(() => ShopConfigUtils.Get().saveShop(new Shop { id = "1", name = "测试小店" }));
            Saved(() => ShopConfigUtils.Get().saveShopConfig(new ShopConf()));
            GlobalSetting.SetEmpty();
            Saved(() => PromotionUtils.get().replace(new List<PromotionPlan>()));
            Ride.@global.Global.sOfflineMode = false;

            ProPool.SetEmpty();
            Load(products.Length > 0 ? products : new[] { Cola(), Chips(), Apple() });
        }

        /// <summary>The logged-in cashier and an empty config list, and nothing else of a shop.</summary>
        public static void LogIn(string staffNo = "1001")
        {
            ShopConfigUtils.SetEmpty();
            Saved(() => ShopConfigUtils.Get().saveStaffInfo(new Staff { id = "9", no = staffNo, name = "收银员甲" }));
            Saved(() => ShopConfigUtils.Get().SaveShopConfigList(new ShopConfigList()));
        }

        /// <summary>
        /// Runs one of the code's save calls: each keeps the value in memory first, then writes it to
        /// the shop database, whose path comes from the ini file that Config reads through kernel32
        /// (Windows only), so under Mono the write fails after the value is in place.
        /// </summary>
        public static void Saved(Action save)
        {
            try { save(); }
            catch (DllNotFoundException) { }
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
                // The task fills the pool, then stores the version through LocalData (kernel32 under Mono).
                new LoadProListTask().setIsActive(false).setForceOnlineLoad(false).setProcessCallback(true).Exec();
            }
        }
    }
}
