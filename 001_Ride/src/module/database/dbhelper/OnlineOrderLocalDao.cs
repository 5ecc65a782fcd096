/*
 * Keeps a local copy of online orders in a SQLite table, one row per order. The product list,
 * payment methods and member are stored as JSON text, and a date column holds the day the row was
 * written. Constructing the DAO removes rows dated 30 or more days back. QueryAll lists orders
 * newest first, optionally filtered by exact date and by part of the order number; QueryOrderByNo
 * fetches a single order. The UpdataByNo overloads change the refund flag and relation number, and
 * DeleteByNo removes rows. Reads, updates and deletes hold the inherited locker; Insert does not.
 */
using Ride.module.order.model;
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.util;
using Ride.module.product.model;
using System;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 本地在线订单表
    /// </summary>
    public class OnlineOrderLocalDao : BaseDBHelper<OnlineOrder>
    {
        /// <summary>
        /// 初始化并删除超过30天的数据
        /// </summary>
        public OnlineOrderLocalDao()
        {
            // The cutoff is today minus 30 days in yyyy-MM-dd form. Insert stores dates in the
            // same form, so comparing them as text with <= orders them by day. Rows from the
            // cutoff day and earlier are passed to Delete as the condition.
            var daydate = DateUtils.FormatDate(DateTime.Now.AddDays(-30), "yyyy-MM-dd");
            Delete($"date <= '{daydate}'");
        }

        public override string TableName()
        {
            return "online_order_local";
        }

        /// <summary>
        /// 如果在线订单 表不存在，那么创建本地在线订单表
        /// </summary>
        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // The positional reads below rely on this column order: 1 no, 2 type, 4 create_time
            // through 15 change_price, 16 is_refund_order, 17 direct_payment. Column 0 (id) and
            // column 3 (date) are not read back into OnlineOrder.
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName()
                + "(id integer  primary key autoincrement,no text, type text, date date, create_time text, original_price text, price text, staff_no text, relation_no text, prolist text, paymethod_list text, member text, remark text, shop_name text, PrintData text, change_price text,is_refund_order integer,direct_payment integer);";
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 加载所有在线订单
        /// </summary>
        /// <returns></returns>
        public List<OnlineOrder> QueryAll(string date = "", string where = null)
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                List<OnlineOrder> result = new List<OnlineOrder>();

                string sql = "select * from " + TableName();
                // Both filters are optional. With a date only, the SQL gets WHERE date = @date.
                // With where only, it gets WHERE no LIKE @where. With both, the two are joined by
                // AND.
                if (date.NotEmpty())
                    sql += " where date = @date";
                if (where.NotEmpty())
                    sql += (date.NotEmpty() ? " and" : " where") + " no Like @where";
                // create_time is a text column, so the ordering is string comparison in descending
                // order.
                sql += " ORDER BY create_time DESC";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                if (date.NotEmpty())
                    cmd.Parameters.AddWithValue("@date", date);
                if (where.NotEmpty())
                    cmd.Parameters.AddWithValue("@where", "%" + where + "%");
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OnlineOrder q = new OnlineOrder();
                        // Every text column is read with GetString and no DBNull check. Insert
                        // writes interpolated strings, which never yield NULL.
                        q.no = reader.GetString(1);
                        q.type = reader.GetString(2);
                        q.create_time = reader.GetString(4);
                        q.original_price = reader.GetString(5);
                        q.price = reader.GetString(6);
                        q.staff_no = reader.GetString(7);
                        q.relation_no = reader.GetString(8);
                        q.prolist = JsonUtils.FromJson<List<Product>>(reader.GetString(9), false);
                        q.paymethod_list = JsonUtils.FromJson<List<PayMethod>>(reader.GetString(10), false);
                        q.member = JsonUtils.FromJson<Ride.module.member.model.Member>(reader.GetString(11), false);
                        q.remark = reader.GetString(12);
                        q.shop_name = reader.GetString(13);
                        q.PrintData = reader.GetString(14);
                        q.change_price = reader.GetString(15);
                        // Any nonzero value in is_refund_order means a refund. UpdataByNo writes
                        // its status argument into this column.
                        q.IsRefundOrder = reader.GetInt16(16) != 0 ? true : false;
                        q.direct_payment = reader.GetInt16(17);
                        result.Add(q);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// When no row matches, this returns a blank OnlineOrder rather than null. Callers must
        /// inspect a field such as no to detect that nothing was found.
        /// </summary>
        public OnlineOrder QueryOrderByNo(string no = "")
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                OnlineOrder q = new OnlineOrder();
                string sql = "select * from " + TableName()
                    + string.Format(" where no = @no LIMIT {0}", 1);
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@no", $"{no}");
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // LIMIT 1 and the break both stop at the first matching row.
                    while (reader.Read())
                    {
                        q = new OnlineOrder();
                        q.no = reader.GetString(1);
                        q.type = reader.GetString(2);
                        q.create_time = reader.GetString(4);
                        q.original_price = reader.GetString(5);
                        q.price = reader.GetString(6);
                        q.staff_no = reader.GetString(7);
                        q.relation_no = reader.GetString(8);
                        q.prolist = JsonUtils.FromJson<List<Product>>(reader.GetString(9), false);
                        q.paymethod_list = JsonUtils.FromJson<List<PayMethod>>(reader.GetString(10), false);
                        q.member = JsonUtils.FromJson<Ride.module.member.model.Member>(reader.GetString(11), false);
                        q.remark = reader.GetString(12);
                        q.shop_name = reader.GetString(13);
                        q.PrintData = reader.GetString(14);
                        q.change_price = reader.GetString(15);
                        q.IsRefundOrder = reader.GetInt16(16) != 0 ? true : false;
                        q.direct_payment = reader.GetInt16(17);
                        break;
                    }
                    return q;
                }
            }
        }

        /// <summary>
        /// All rows in one call share today's date, computed once at the start. The 30-day cleanup
        /// and the QueryAll date filter compare against this value.
        /// </summary>
        public override void Insert(params OnlineOrder[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            var date = DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd");
            foreach (OnlineOrder m in content)
            {
                cmd.CommandText = "INSERT INTO  " + TableName() + " (no,type,date,create_time,original_price,price,staff_no,relation_no,prolist,paymethod_list,member,remark,shop_name,PrintData,change_price,is_refund_order,direct_payment) VALUES("
                    + "@no,@type,@date,@create_time,@original_price,@price,@staff_no,@relation_no,@prolist,@paymethod_list,@member,@remark,@shop_name,@PrintData,@change_price,@is_refund_order,@direct_payment)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@no", $"{m.no}");
                cmd.Parameters.AddWithValue("@type", $"{m.type}");
                cmd.Parameters.AddWithValue("@date", $"{date}");
                cmd.Parameters.AddWithValue("@create_time", $"{m.create_time}");
                cmd.Parameters.AddWithValue("@original_price", $"{m.original_price}");
                cmd.Parameters.AddWithValue("@price", $"{m.price}");
                cmd.Parameters.AddWithValue("@staff_no", $"{m.staff_no}");
                cmd.Parameters.AddWithValue("@relation_no", $"{m.relation_no}");
                // The product list, payment methods and member are serialised to JSON here.
                // QueryAll and QueryOrderByNo parse them back.
                cmd.Parameters.AddWithValue("@prolist", $"{JsonUtils.ToJson(m.pro_list)}");
                cmd.Parameters.AddWithValue("@paymethod_list", $"{JsonUtils.ToJson(m.paymethod_list)}");
                cmd.Parameters.AddWithValue("@member", $"{JsonUtils.ToJson(m.member)}");
                cmd.Parameters.AddWithValue("@remark", $"{m.remark}");
                cmd.Parameters.AddWithValue("@shop_name", $"{m.shop_name}");
                cmd.Parameters.AddWithValue("@PrintData", $"{m.PrintData}");
                cmd.Parameters.AddWithValue("@change_price", $"{m.change_price}");
                cmd.Parameters.AddWithValue("@is_refund_order", $"{m.is_refund_order}");
                cmd.Parameters.AddWithValue("@direct_payment", $"{m.direct_payment}");
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Delegates to the params overload, so an empty list inserts nothing.
        /// </summary>
        public override void Insert(List<OnlineOrder> list)
        {
            Insert(list.ToArray());
        }
        /// <summary>
        /// 根据订单号删除本地在线订单
        /// </summary>
        public void DeleteByNo(params string[] nos)
        {
            // Every row carrying each number is deleted. Failures are logged and swallowed,
            // leaving earlier deletions in place.
            try
            {
                lock (locker)
                {
                    SQLiteConnection conn = GetConn();

                    foreach (string no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        cmd.CommandText = "DELETE FROM " + TableName() + " WHERE no = @no";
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

        /// <summary>
        /// For each number, sets is_refund_order to status (default 1) and overwrites relation_no.
        /// relation_no defaults to empty, which replaces any stored value with empty text.
        /// </summary>
        public void UpdataByNo(string[] nos, int status = 1, string relation_no = "")
        {
            try
            {
                lock (locker)
                {
                    SQLiteConnection conn = GetConn();

                    foreach (string no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        // status is written into the SQL text as an integer. relation_no and no
                        // are bound as parameters.
                        cmd.CommandText = $"UPDATE {TableName()} SET is_refund_order = {status},relation_no = @relation_no WHERE no = @no";
                        cmd.Parameters.AddWithValue("@relation_no", $"{relation_no}");
                        cmd.Parameters.AddWithValue("@no", $"{no}");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "UpdataByNo异常：" + JsonUtils.ToJson(nos));
            }
        }

        /// <summary>
        /// Changes only relation_no and leaves is_refund_order as it was. A string second argument
        /// selects this overload, and an int selects the one above.
        /// </summary>
        public void UpdataByNo(string[] nos, string relation_no = "")
        {
            try
            {
                lock (locker)
                {
                    SQLiteConnection conn = GetConn();

                    foreach (string no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        cmd.CommandText = "UPDATE " + TableName() + " SET " + " relation_no = @relation_no " + " WHERE " + " no = @no";
                        cmd.Parameters.AddWithValue("@relation_no", $"{relation_no}");
                        cmd.Parameters.AddWithValue("@no", $"{no}");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged with the numbers and swallowed. Rows updated before the
                // failure keep the new relation_no.
                LogHelper.Error(e, "UpdataByNo异常：" + JsonUtils.ToJson(nos));
            }
        }
    }
}
