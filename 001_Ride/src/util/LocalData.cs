/*
 * Shop-scoped key-value settings: a static in-memory Map sits in front of the shop's
 * ShopConfigDao. Init must run first; it records the shop id, clears the cache and preloads it
 * from the database. Reads hit the cache and fall back to the DAO, writes go to both, and every
 * operation shares one lock.
 */
using System;
using Ride.module.database.dbhelper;

namespace Ride.util {
    public static class LocalData {
        private static string _shopId;

        public static String QZSignId = null;
        private static Map<string, string> sMapCache = new Map<string, string>();

        public static void Init(string shopId) {
            _shopId = shopId;
            sMapCache.Clear();
            Config.set("SHOP_ID", _shopId, "app");
            // Config.set runs before this check, so an empty shop id is still stored, and the
            // cache stays empty.
            if (String.IsNullOrEmpty(shopId)) return;

            ShopConfigDao dao = Dao();
            sMapCache.PutAll(dao.InitAndQueryData());
        }

        /// <summary>
        /// 缓存数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expireDay">缓存天数,0表示永不过期</param>
        public static void Put(String key, Object value, float expireDay = 0) {
            // String literals are interned, so every lock("localDataOp") anywhere in the process
            // uses the same object.
            lock ("localDataOp") {
                var expire = 0L;
                if (expireDay > 0)
                    expire = DateUtils.getTimeStampSeconds() + (long)(expireDay * 3600f * 24f);
                String valueString = value?.ToString() ?? "";
                sMapCache.Put(key, valueString);
                Dao().SetValue(key, valueString, expire);
            }
        }

        public static void PutObj(string key, Object value) {
            Put(key, JsonUtils.ToJson(value));
        }

        public static String Get(string key, String def = "") {
            lock ("localDataOp") {
                // With no shop set, every read returns def without touching the cache or the
                // database.
                if (String.IsNullOrEmpty(_shopId)) {
                    return def;
                }

                // Database misses are cached as null, so later reads of the same key return def
                // without a query until Init clears the cache.
                if (sMapCache.ContainsKey(key)) return sMapCache.Get(key) ?? def;
                var valueString = Dao().QueryValue(key, null);
                sMapCache.Put(key, valueString);
                return valueString ?? def;
            }
        }

        public static T Get<T>(string key) {
            return JsonUtils.FromJson<T>(Get(key));
        }

        public static int GetInt(string key) {
            return DecimalUtils.ParseInt(Get(key));
        }

        private static ShopConfigDao Dao() {
            return DaoManager.Get().ShopConfigDao(_shopId);
        }
    }
}
