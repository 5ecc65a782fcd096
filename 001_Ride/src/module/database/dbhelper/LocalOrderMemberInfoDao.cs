/*
 * Stores member add-on records for local orders in a SQLite table of auto-numbered rows, each
 * holding a member number, an app id and a payment-info JSON string. CreateTableIfNoExists defines
 * the four columns, and QueryAll reads them back by position. Insert writes one row per item
 * through a single reused command. DeleteByNo removes rows by their generated id and logs failures
 * instead of throwing them. QueryAll and DeleteByNo hold the locker object inherited from
 * BaseDBHelper, so they do not interleave with other code locking on it.
 */
using Ride.module.order.model;
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 本地订单会员附加信息
    /// </summary>
    public class LocalOrderMemberInfoDao : BaseDBHelper<OrderVipInfo>
    {
        /// <summary>
        /// 本地订单会员附加信息 表名称
        /// </summary>
        /// <returns></returns>
        public override string TableName()
        {
            return "local_order_member_info";
        }

        /// <summary>
        /// 如果本地订单会员附加信息 表不存在，那么创建本地订单会员附加信息表
        /// </summary>
        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // The column order here is what QueryAll's positional reads expect: 0 id, 1 vip_no, 2
            // appid, 3 pay_info_json. Inserting a column before these would shift every index.
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName()
                + "(id integer  primary key autoincrement,vip_no text, appid text, pay_info_json text);";
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 加载所有本地订单会员附加信息
        /// </summary>
        /// <returns></returns>
        public List<OrderVipInfo> QueryAll()
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                List<OrderVipInfo> result = new List<OrderVipInfo>();

                string sql = "select * from " + TableName();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OrderVipInfo q = new OrderVipInfo();
                        // Every text column is read with GetString and no DBNull check. Insert
                        // keeps that valid by never writing NULL into these columns.
                        q.id = reader.GetInt32(0);
                        q.vip_no = reader.GetString(1);
                        q.appid = reader.GetString(2);
                        q.pay_info_json = reader.GetString(3);
                        result.Add(q);
                    }
                    // Returning inside the using block disposes the reader before the list reaches
                    // the caller.
                    return result;
                }
            }
        }

        /// <summary>
        /// Each item becomes a new row, and SQLite assigns its id. The command is built once, and
        /// its parameters are cleared for each item so values from the previous row are not reused.
        /// No lock is taken here.
        /// </summary>
        public override void Insert(params OrderVipInfo[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);

            foreach (OrderVipInfo m in content)
            {
                cmd.CommandText = "INSERT INTO  " + TableName() + " (vip_no,appid,pay_info_json) VALUES(@vip_no,@appid,@pay_info_json)";
                cmd.Parameters.Clear();
                // Interpolating a null property yields an empty string, so these columns never
                // hold NULL.
                cmd.Parameters.AddWithValue("@vip_no", $"{m.vip_no}");
                cmd.Parameters.AddWithValue("@appid", $"{m.appid}");
                cmd.Parameters.AddWithValue("@pay_info_json", $"{m.pay_info_json}");
                cmd.ExecuteNonQuery();
            }
        }
        public override void Insert(List<OrderVipInfo> list)
        {
            // Delegates to the params overload, so an empty list inserts nothing.
            Insert(list.ToArray());
        }

        /// <summary>
        /// 根据id删除订单会员附加信息
        /// </summary>
        public void DeleteByNo(params int[] nos)
        {

            // Each value is compared with the integer id column, not with vip_no. There is no
            // transaction, so rows deleted before a failure stay deleted. The failure is logged
            // with the whole input as JSON and not rethrown.
            try
            {
                lock (locker)
                {
                    SQLiteConnection conn = GetConn();

                    foreach (int no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn)
                        {
                            CommandText = string.Format("DELETE FROM {0} WHERE id = '{1}'", TableName(), no)
                        };
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "Delete本地订单会员积分数据异常：" + JsonUtils.ToJson(nos));
            }
        }

    }
}
