/*
 * Persists refund orders locally in SQLite, each row holding an order number, Base64-encoded
 * content and an integer status. Insert encodes the content and writes one row per order. QueryAll
 * reads every row back into OffLineOrderToLocal objects with the content decoded, and DeleteByNo
 * removes rows by order number. QueryAll and DeleteByNo hold the base class's locker, while Insert
 * does not.
 */
using Ride.module.order.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 退款单dao
    /// </summary>
    public class TqRefundOrderDao : BaseDBHelper<OffLineOrderToLocal>
    {

        public override String TableName()
        {
            return "tq_refund_order";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // QueryAll reads columns by position, so the order id, no, content, status must stay
            // as declared here.
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement,no text, content text,status integer);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 查询所有
        /// </summary>
        /// <returns></returns>
        public List<OffLineOrderToLocal> QueryAll()
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                List<OffLineOrderToLocal> list = new List<OffLineOrderToLocal>();
                String sql = "select * from " + TableName();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Positions 0..3 map to id, no, content and status. A NULL in no or
                        // content would make GetString throw, which Insert avoids by storing ""
                        // for nulls.
                        OffLineOrderToLocal local = new OffLineOrderToLocal
                        {
                            id = reader.GetInt32(0),
                            no = reader.GetString(1),
                            content = reader.GetString(2),
                            status = reader.GetInt32(3)
                        };
                        local.content = Base64Utils.decode(local.content);
                        list.Add(local);
                    }
                    return list;
                }
            }

        }


        public override void Insert(params OffLineOrderToLocal[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            foreach (var local in content)
            {
                String content2 = Base64Utils.encode(local.content);
                // Command text and parameters are reset for each order so the same command object
                // can be reused for every row.
                command.CommandText = String.Format("INSERT INTO  {0} (no,content,status)  VALUES(@no,@content,@status)", TableName());
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@no", local.no ?? "");
                command.Parameters.AddWithValue("@content", content2 ?? "");
                command.Parameters.AddWithValue("@status", local.status);
                command.ExecuteNonQuery();
            }
        }

        public override void Insert(List<OffLineOrderToLocal> list)
        {
            // A null list throws before any row is written; an empty list writes nothing.
            Insert(list.ToArray());
        }

        /// <summary>
        /// 删除退款的单
        /// </summary>
        /// <param name="nos"></param>
        public void DeleteByNo(params String[] nos)
        {
            try
            {

                lock (locker)
                {
                    SQLiteConnection conn = GetConn();
                    // Each number is deleted with its own command, and a number that matches
                    // several rows removes them all. A null number becomes "".
                    foreach (var headNo in nos)
                    {
                        SQLiteCommand command = new SQLiteCommand(conn);
                        command.CommandText = "DELETE FROM " + TableName() + " WHERE no = @no";
                        command.Parameters.AddWithValue("@no", headNo ?? "");
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged together with the requested numbers and then swallowed,
                // so callers get no failure signal. Rows deleted before the failure stay deleted.
                LogHelper.Error(e, "DeleteByNo异常："+ JsonUtils.ToJson(nos));
                

            }
        }

    }
}
