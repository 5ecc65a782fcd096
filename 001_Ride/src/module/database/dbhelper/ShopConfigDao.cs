/*
 * Stores shop configuration as key/value rows in SQLite, each with an optional expiry time in
 * seconds. SetValue writes or replaces a row, and QueryValue reads one value with a default.
 * InitAndQueryData loads every unexpired row into a map and deletes rows whose expiry has passed.
 * An expire_time of zero or null means the key never expires.
 */
using Ride.util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 店铺配置dao
    /// </summary>
    public class ShopConfigDao : BaseDBHelper<Pair<String, String>>
    {
        public String ShopId { get; set; }

        public ShopConfigDao(String shopId)
        {
            ShopId = shopId;
        }

        public override String TableName()
        {
            return "shop_config";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(vkey varchar  primary key ,value text ,expire_time long);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

        public override void Insert(params Pair<string, string>[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            foreach (Pair<string,string> pair in content)
            {
                // Plain INSERT without expire_time. Because vkey is the primary key, inserting an
                // existing key throws a constraint error and the remaining pairs are not written.
                // Null keys and values are stored as "".
                command.CommandText = "INSERT INTO  " + TableName() + " (vkey,value)  VALUES(@vkey,@value)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@vkey", pair.First ?? "");
                command.Parameters.AddWithValue("@value", pair.Second ?? "");
                command.ExecuteNonQuery();
            }
        }

        public String QueryValue(String key, String def = "")
        {
            // A null or empty key returns def without querying.
            if (string.IsNullOrEmpty(key))
            {
                return def;
            }
            SQLiteConnection conn = GetConn();
            String sql = "select value from " + TableName() + " where vkey = @vkey  limit 1";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.Parameters.AddWithValue("@vkey", key);
            var reader = command.ExecuteReader();
            // Expiry is not checked here, so an expired row not yet purged by InitAndQueryData is
            // still returned.
            while (reader.Read())
            {
                def = reader.GetString(0);
                break;
            }

            return def;
        }


        public Map<String, String> InitAndQueryData()
        {

            lock (this.GetType().FullName)
            {
                SQLiteConnection conn = GetConn();
                String sql = "select * from " + TableName();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                Map<String, String> data = new Map<string, string>();
                long timestemp = DateUtils.getTimeStampSeconds();
                List<string> delKeys = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        String key = reader.GetString(0);
                        String value = reader.GetString(1);
                        // A null expire_time, as left by Insert, reads as 0 and never expires.
                        long expire_time = reader.IsDBNull(2) ? 0 : reader.GetInt64(2);
                        // Example: with expire_time 1000, a current time of 1001 skips the row and
                        // queues it for deletion. At exactly 1000 the row is kept, because the
                        // test is strictly greater-than.
                        if ((expire_time > 0) && (timestemp > expire_time))
                        {
                            delKeys.Add(key);
                            continue;
                        }
                        // vkey is the primary key, so duplicates should not occur; if one did, the
                        // first row read would be kept.
                        if (!data.ContainsKey(key))
                        {
                            data.Put(key, value, KeyAlreadyExistAction.REPLACE);
                        }

                    }
                }
                //删除过期数据
                try
                {
                    if (delKeys.Count > 0)
                    {
                        // For three expired keys this builds "@key0,@key1,@key2" (the trailing
                        // comma is removed) and binds each key by index, so key text never goes
                        // into the SQL string.
                        String delkeys = "";
                        for (int index = 0; index < delKeys.Count; index++)
                        {
                            delkeys += "@key" + index + ",";
                        }
                        if (delkeys.Length > 0)
                        {
                            delkeys = delkeys.Substring(0, delkeys.Length - 1);
                        }
                        String sql2 = "delete  from " + TableName() + " where vkey in (" + delkeys + ")";
                        using (SQLiteCommand command3 = new SQLiteCommand(sql2, conn))
                        {
                            for (int index = 0; index < delKeys.Count; index++)
                            {
                                command3.Parameters.AddWithValue("@key" + index, delKeys[index]);
                            }
                            command3.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed delete is logged and the map is still returned, so the expired rows
                    // are retried on the next load. The exception is rethrown only when
                    // Debug.debug is set.
                    LogHelper.Warn("InitDataException",e);
                    if (Debug.debug)
                    {
                        throw;
                    }
                }
                return data;
            }
        }

        public bool SetValue(String key, string value,long expireTime=0)
        {
            if (string.IsNullOrEmpty(key)){
                return false;
            }
            if(value==null) value = "";
            SQLiteConnection conn = GetConn();
            // REPLACE deletes any existing row with the same vkey and inserts a new one, so
            // calling without expireTime resets an earlier expiry to 0, meaning the key no longer
            // expires.
            String sql = String.Format("replace into {0} (vkey,value,expire_time) values(@vkey,@value,@expire_time)", TableName());
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.Parameters.AddWithValue("@vkey", key);
            command.Parameters.AddWithValue("@value", value);
            command.Parameters.AddWithValue("@expire_time", expireTime);
            int effect = command.ExecuteNonQuery();
            return effect > 0;
        }
    }
}
