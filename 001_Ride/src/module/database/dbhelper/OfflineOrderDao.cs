/*
 * Queues orders made offline in a SQLite table. Each row holds an order number, the order content
 * passed through Base64Utils.encode, a status in order_type, and a manual-confirmation flag. The
 * constructor tries to add the two later columns to tables that lack them. Insert writes new rows
 * with status 0, UpdataByNo sets the status, QueryTypeByNo reads it back, QueryAll returns all
 * rows decoded, and DeleteByNo removes rows. The query, update and delete methods hold the
 * inherited locker; Insert does not.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.util;
using Ride.module.order.model;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 离线订单表
    /// </summary>
    public class OfflineOrderDao : BaseDBHelper<OffLineOrder>
    {
        /// <summary>
        /// ALTER TABLE ADD COLUMN throws when the column already exists. Each attempt therefore has
        /// its own empty catch, and the second still runs if the first fails.
        /// </summary>
        public OfflineOrderDao() : base()
        {
            //添加离线上传类型
            try
            {
                SQLiteConnection conn = GetConn();
                string sql = "ALTER TABLE " + TableName()
                    + " ADD COLUMN order_type INTEGER";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            //添加离线类型是否手动确认
            try
            {
                SQLiteConnection conn = GetConn();
                string sql = "ALTER TABLE " + TableName()
                    + " ADD COLUMN isManuallyAffirm INTEGER";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }



        }

        /// <summary>
        /// 离线订单 表名称
        /// </summary>
        /// <returns></returns>
        public override string TableName()
        {
            return "offline_order";
        }



        /// <summary>
        /// 如果离线订单 表不存在，那么创建离线订单表
        /// </summary>
        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // A newly created table gets order_type and isManuallyAffirm directly. QueryTypeByNo
            // reads position 3 and QueryAll reads position 4.
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName()
                + "(id integer  primary key autoincrement,no text, content text, order_type integer, isManuallyAffirm integer)";
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 加载所有离线订单
        /// </summary>
        /// <returns></returns>
        public List<OffLineOrder> QueryAll()
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                List<OffLineOrder> result = new List<OffLineOrder>();

                string sql = "select * from " + TableName();

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OffLineOrder q = new OffLineOrder();
                        q.id = reader.GetInt32(0);
                        q.no = reader.GetString(1);
                        q.content = reader.GetString(2);
                        // Rows written before this column existed hold NULL, which counts as false
                        // here. Only the stored value 1 counts as true.
                        q.isManuallyAffirm = !reader.IsDBNull(4) && reader.GetInt32(4) == 1;
                        // Content is decoded after reading, reversing the encode in Insert.
                        // order_type is not loaded into the returned objects.
                        q.content = Base64Utils.decode(q.content);
                        result.Add(q);
                    }
                    return result;
                }
            }
        }

        public override void Insert(params OffLineOrder[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);

            foreach (OffLineOrder m in content)
            {
                // The bool is stored as 1 or 0 in the integer column.
                int isManuallyAffirm = m.isManuallyAffirm ? 1 : 0;
                var json = Base64Utils.encode(m.content);
                cmd.CommandText = string.Format("INSERT INTO  {0} (no,content,order_type,isManuallyAffirm)  VALUES(@no,@content,@order_type,@isManuallyAffirm)", TableName());
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@no", $"{m.no}");
                cmd.Parameters.AddWithValue("@content", $"{json}");
                // Every new row starts with order_type 0. QueryTypeByNo also returns 0 for unknown
                // numbers.
                cmd.Parameters.AddWithValue("@order_type", 0);
                cmd.Parameters.AddWithValue("@isManuallyAffirm", isManuallyAffirm);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sets order_type to status (default 1) on every row carrying each given number. status is
        /// written into the SQL text as an integer, and the number is bound as a parameter.
        /// </summary>
        public void UpdataByNo(string[] nos, int status = 1)
        {
            try
            {
                lock (locker)
                {
                    SQLiteConnection conn = GetConn();

                    foreach (string no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn)
                        {
                            CommandText = string.Format("UPDATE {0} SET order_type = {1} WHERE no = @no", TableName(), status)
                        };
                        cmd.Parameters.AddWithValue("@no", $"{no}");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged with all numbers and swallowed. Rows updated before the
                // failure stay updated.
                LogHelper.Error(e, "UpdataByNo异常：" + JsonUtils.ToJson(nos));
            }
        }
        /// <summary>
        /// Returns the order_type of the first row matching no. It returns 0 when no row matches or
        /// the column is NULL, so a missing order and an order still at 0 look the same.
        /// </summary>
        public int QueryTypeByNo(string no)
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();

                string sql = "select * from " + TableName() + string.Format(" WHERE no = @no LIMIT {0}", 1);

                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@no", $"{no}");
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The first row read ends the method.
                        return reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
                    }

                    return 0;
                }
            }
        }

        public override void Insert(List<OffLineOrder> list)
        {
            // Delegates to the params overload, so an empty list inserts nothing.
            Insert(list.ToArray());

        }

        /// <summary>
        /// 根据订单号删除离线订单
        /// </summary>
        public void DeleteByNo(params string[] nos)
        {

            // Several rows can share one number, and each matching row is deleted. Failures are
            // logged and swallowed, leaving earlier deletions in place.
            try
            {
                lock (locker)
                {
                    SQLiteConnection conn = GetConn();

                    foreach (string no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        cmd.CommandText = "DELETE FROM  " + TableName() + " WHERE no = @no";
                        cmd.Parameters.AddWithValue("@no", $"{no}");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "DeleteByNo异常：" + JsonUtils.ToJson(nos));
            }
        }
    }
}
