/*
 * Keeps a local copy of offline orders in save_order_for_local: each row holds a number, Base64
 * content, a status flag and the day it was written as yyyy-MM-dd text. Construction deletes rows
 * three or more days old, and Insert stamps each row with today's date. UpdataByNo changes status
 * by number, and the query methods decode content on the way out. The two reads, DeleteByNo and
 * UpdataByNo hold locker; the two write-by-number methods also log and swallow their exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public class SaveOrderForUnusualDao : BaseDBHelper<OffLineOrderToLocal>
    {
        
         
        public SaveOrderForUnusualDao(): base()
        {
            // If today is day N, this gives day N-3, and the condition date <= that day removes
            // rows from day N-3 and earlier while keeping N-2 and N-1. The text comparison orders
            // dates correctly because the yyyy-MM-dd form has a fixed width.
            string date = DateUtils.FormatDate(DateTime.Now.AddDays(-3), "yyyy-MM-dd");
            // The condition is built as SQL text with the formatted date inside quotes and passed
            // to the base Delete.
            Delete("date <= '"+date+"'" );
        }
        public override string TableName()
        {
            return "save_order_for_local";
        }
        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(id integer  primary key autoincrement,no text, content text,status int, date date);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// When date is non-empty, only rows stored for that day are returned; otherwise every row
        /// is returned.
        /// </summary>
        public List<OffLineOrderToLocal> QueryAll(string date="")
        {
            lock (locker)
            {
                var conn = GetConn();
                List<OffLineOrderToLocal> res = new List<OffLineOrderToLocal>();
                string sql = "select * from " + TableName() ;
                // The same NotEmpty check guards both the filter text and its parameter, so the
                // two stay in step.
                if(date .NotEmpty())
                    sql += " where date = @Date";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                if (date.NotEmpty())
                    cmd.Parameters.AddWithValue("@Date", date);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var obj = new OffLineOrderToLocal
                        {
                            id = reader.GetInt32(0),
                            no = reader.GetString(1),
                            status = reader.GetInt32(3),
                            content = reader.GetString(2), 
                        };
                        obj.content = Base64Utils.decode(obj.content);
                        res.Add(obj);
                    }

                    return res;
                } 
            }
        }

        /// <summary>
        /// Returns the first row with the given number, or a new empty OffLineOrderToLocal when
        /// none matches, never null. Callers must check its fields to tell a miss from a hit.
        /// </summary>
        public OffLineOrderToLocal QueryOrderByNo(string no="")
        {
            lock (locker)
            { 
                var conn = GetConn();
                OffLineOrderToLocal res = new OffLineOrderToLocal();
                string sql = "select * from " + TableName() + " " +
                             "where no = @No LIMIT 1";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@No", no ?? "");

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        res = new OffLineOrderToLocal
                        {
                            id = reader.GetInt32(0),
                            no = reader.GetString(1),
                            status = reader.GetInt16(3),
                            content = reader.GetString(2), 
                        };
                        res.content = Base64Utils.decode(res.content);
                        // break stops after the first row, which matches the LIMIT 1 in the query.
                        break;
                    }

                    return res;
                }
            }
        }
        
        public override void Insert(params OffLineOrderToLocal[] content)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            // Taken once per call, in the same yyyy-MM-dd form that the constructor's cleanup
            // compares against.
            string date = DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd");
            foreach (var item in content)
            {
                string content2base64 = Base64Utils.encode(item.content);
                cmd.CommandText =
                    $"INSERT INTO  {TableName()} (no,content,status,date)  VALUES(@No,@Content,@Status,@Date)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@No", item.no ?? "");
                cmd.Parameters.AddWithValue("@Content", content2base64 ?? "");
                cmd.Parameters.AddWithValue("@Status", item.status);
                cmd.Parameters.AddWithValue("@Date", date);
                cmd.ExecuteNonQuery();
                
            }
        }
        public override  void Insert(List<OffLineOrderToLocal> list)
        {
            Insert(list.ToArray());
        }


        /// <summary>
        /// Runs one DELETE per number under locker. An exception stops the remaining numbers, keeps
        /// the earlier deletions and is logged.
        /// </summary>
        public void DeleteByNo(params string[] nos)
        {
            try
            {
                lock (locker)
                {
                    var conn = GetConn();
                    foreach (var no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        cmd.CommandText = "DELETE FROM " + TableName() + " WHERE no = @No";
                        cmd.Parameters.AddWithValue("@No", no ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
                
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "DeleteByNo异常："+ JsonUtils.ToJson(nos));
            }
        }

        /// <summary>
        /// Sets status on every row matching each number, one UPDATE per number under locker;
        /// status defaults to 1. An error stops the loop and is logged rather than rethrown.
        /// </summary>
        public void UpdataByNo(string[] nos, int status = 1)
        {
            try
            {
                lock (locker)
                {
                    var conn = GetConn();
                    foreach (var no in nos)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn)
                        {
                            CommandText = $"UPDATE {TableName()} SET status = @Status WHERE no = @No"
                        };
                        cmd.Parameters.AddWithValue("@Status", status);
                        cmd.Parameters.AddWithValue("@No", no ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
                
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "UpdataByNo异常："+ JsonUtils.ToJson(nos));
            }
        }
    }
}
