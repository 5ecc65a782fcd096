/*
 * Persists saved staff login records in a SQLite table keyed by shop id concatenated with staff
 * id. On insert, the password, its MD5 column, the token and the session id go through
 * Base64Utils.encode, and the shop info is serialised to JSON. QueryAll reverses both steps and
 * can be limited to one shop. The key is built from the two ids and Insert uses INSERT OR REPLACE,
 * so saving the same staff again overwrites the earlier row. QueryAll holds the inherited locker;
 * Insert does not.
 */
using Ride.util;
using Ride.module.shop.model;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// Dao 本地账号信息
    /// </summary>
    public class LocalStaffInfoDao : BaseDBHelper<LocalStaffInfo>
    {
        /// <summary>
        /// 表名称
        /// </summary>
        /// <returns></returns>
        public override string TableName()
        {
            return "local_staff_info";
        }

        /// <summary>
        /// 如果账号信息 表不存在，那么创建本地账号信息表
        /// </summary>
        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // The column order must match the positional reads in QueryAll. Column 0 (id) is
            // written but never read back.
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName()
                + "(id text primary key,shopid text, staffid text,psw text, pswMd5 text,token text,sessionsid text,shopinfo text);";
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 加载所有账号信息
        /// </summary>
        /// <returns></returns>
        public List<LocalStaffInfo> QueryAll(string shopid = "")
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                List<LocalStaffInfo> result = new List<LocalStaffInfo>();

                string sql = "select * from " + TableName();

                // An empty shopid, which is the default, omits the WHERE clause and returns every
                // stored record. The same test is repeated below so that @shopid is bound only
                // when the placeholder exists.
                if (shopid.NotEmpty())
                    sql += " where shopid = @shopid";

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                if (shopid.NotEmpty())
                    cmd.Parameters.AddWithValue("@shopid", shopid);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        LocalStaffInfo q = new LocalStaffInfo();
                        q.shopid = reader.GetString(1);
                        q.staffid = reader.GetString(2);
                        q.psw = reader.GetString(3);
                        q.pswMd5 = reader.GetString(4);
                        q.token = reader.GetString(5);
                        q.sessionsid = reader.GetString(6);
                        // The shop info column holds the JSON text written by Insert and is turned
                        // back into the result type here.
                        q.shopInfo = JsonUtils.FromJson<net.Result.GetShopInfoResult>(reader.GetString(7), false);

                        // Decoding runs after all columns are read and mirrors the four
                        // Base64Utils.encode calls in Insert. shopid and staffid are stored
                        // unencoded and used as read.
                        q.psw = Base64Utils.decode(q.psw);
                        q.pswMd5 = Base64Utils.decode(q.pswMd5);
                        q.token = Base64Utils.decode(q.token);
                        q.sessionsid = Base64Utils.decode(q.sessionsid);
                        result.Add(q);
                    }
                    return result;
                }
            }
        }

        public override void Insert(params LocalStaffInfo[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);

            foreach (LocalStaffInfo m in content)
            {
                // The key is the plain concatenation of the two ids. For example, shop "12" with
                // staff "345" gives "12345".
                string id = m.shopid + m.staffid;
                string psw = Base64Utils.encode(m.psw);
                string pswMd5 = Base64Utils.encode(m.pswMd5);
                string token = Base64Utils.encode(m.token);
                string sessionsid = Base64Utils.encode(m.sessionsid);
                string shopinfo = JsonUtils.ToJson(m.shopInfo);

                // INSERT OR REPLACE means a second save with the same id replaces the stored row
                // instead of failing on the primary key.
                string sql = "INSERT OR REPLACE INTO  " + TableName() + " (id,shopid,staffid,psw,pswMd5,token,sessionsid,shopinfo) VALUES(@id,@shopid,@staffid,@psw,@pswMd5,@token,@sessionsid,@shopinfo)";

                cmd.CommandText = sql;
                cmd.Parameters.Clear();
                // Interpolation turns null values into empty text, so QueryAll's GetString reads
                // find no NULL in these columns.
                cmd.Parameters.AddWithValue("@id", $"{id}");
                cmd.Parameters.AddWithValue("@shopid", $"{m.shopid}");
                cmd.Parameters.AddWithValue("@staffid", $"{m.staffid}");
                cmd.Parameters.AddWithValue("@psw", $"{psw}");
                cmd.Parameters.AddWithValue("@pswMd5", $"{pswMd5}");
                cmd.Parameters.AddWithValue("@token", $"{token}");
                cmd.Parameters.AddWithValue("@sessionsid", $"{sessionsid}");
                cmd.Parameters.AddWithValue("@shopinfo", $"{shopinfo}");
                cmd.ExecuteNonQuery();
            }
        }
        public override void Insert(List<LocalStaffInfo> list)
        {
            // Delegates to the params overload, so an empty list writes nothing.
            Insert(list.ToArray());
        }
    }
}
