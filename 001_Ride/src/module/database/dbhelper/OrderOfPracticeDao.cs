/*
 * Stores offline practice orders in the practice_order table with a number, Base64-encoded content
 * and the day they were written, and removes old days on construction. Dates are stored as the
 * text of DateTime.Now.Date formatted in the current culture. The constructor cleanup and
 * QuerybyDate both compare that text exactly, so writes and lookups must use the same format.
 * Reads decode content back to plain text. The delete methods catch and log their exceptions,
 * while reads and inserts let them propagate.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public  class OrderOfPracticeDao : BaseDBHelper<OffLineOrder>
    {
         
        public OrderOfPracticeDao(): base()
        {
            //保留最近8天的模式订单数据
            var today = DateTime.Now.Date;
            var keep = new List<string>();
            for (int i = 0; i < 8; i++)
            {
                // i runs from 0 to 7, giving today, yesterday and so on back to seven days ago.
                // The formatting mirrors Insert, so these strings can equal the stored dates; a
                // change of culture between runs would make the stored rows miss the list and be
                // deleted.
                keep.Add(today.AddDays(-i).ToString(CultureInfo.CurrentCulture));
            }
            // Runs on every construction and removes every order whose date is not one of the last
            // eight days in the current culture format.
            DeleteDatesNotIn(keep);
        }

        private void DeleteDatesNotIn(List<string> dates)
        {
            try
            {
                lock (locker)
                {
                    var conn = GetConn();
                    var names = new List<string>();
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        for (int i = 0; i < dates.Count; i++)
                        {
                            names.Add("@D" + i);
                            cmd.Parameters.AddWithValue("@D" + i, dates[i]);
                        }
                        // The parameters are bound before CommandText is set, and the names joined
                        // into the IN list are the same ones added in the loop above.
                        cmd.CommandText = "DELETE FROM  " + TableName() + " WHERE date NOT IN (" + string.Join(",", names) + ")";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "DeleteDatesNotIn异常：" + JsonUtils.ToJson(dates));
            }
        }
        public override string TableName()
        {
            return "practice_order";
        }
        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            // id is autoincremented, and no, content and date are text. The readers below take the
            // columns by index in this order.
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(id integer  primary key autoincrement,no text, content text,date text);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns every row with its content decoded from Base64, and the whole read runs under
        /// locker.
        /// </summary>
        public List<OffLineOrder> QueryAll()
        {
            lock (locker)
            {
                var conn = GetConn();
                List<OffLineOrder> res = new List<OffLineOrder>();
                string sql = "select * from " + TableName() ;
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var obj = new OffLineOrder
                        {
                            id = reader.GetInt32(0),
                            no = reader.GetString(1),
                            content = reader.GetString(2),
                            date = reader.GetString(3),
                        };
                        // Insert stores content Base64-encoded, so it is decoded here before the
                        // order is returned.
                        obj.content = Base64Utils.decode(obj.content);
                        res.Add(obj);
                    }

                    return res;
                }
            }
        }
        
        /// <summary>
        /// date is compared as exact text, so it must be formatted the way Insert formats it to
        /// match any row.
        /// </summary>
        public List<OffLineOrder> QuerybyDate(string date="")
        {
            lock (locker)
            {
                var conn = GetConn();
                List<OffLineOrder> res = new List<OffLineOrder>();
                string sql = "SELECT * FROM " + TableName() + " WHERE date = @Date";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@Date", date);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var obj = new OffLineOrder
                            {
                                id = reader.GetInt32(0),
                                no = reader.GetString(1),
                                content = reader.GetString(2),
                                date = reader.GetString(3),
                            };
                            obj.content = Base64Utils.decode(obj.content);
                            res.Add(obj);
                        }
                        return res;
                    }
                }
            }
        }
        
        
        public override void Insert(params OffLineOrder[] content)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            // The date is computed once before the loop, so all orders in one call get the same
            // date even if the call runs past midnight.
            var date = DateTime.Now.Date.ToString(CultureInfo.CurrentCulture);
            foreach (var item in content)
            {
                string content2base64 = Base64Utils.encode(item.content);
                cmd.CommandText = "INSERT INTO  " + TableName() + " (no,content,date)  VALUES(@No,@Content,@Date)";
                // The command object is reused across items, so the last item's parameters are
                // cleared before binding.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@No", item.no ?? "");
                cmd.Parameters.AddWithValue("@Content", content2base64 ?? "");
                cmd.Parameters.AddWithValue("@Date", date);
                cmd.ExecuteNonQuery();
            }
        }

        public override void Insert(List<OffLineOrder> list)
        {
            Insert(list.ToArray());
        }


        /// <summary>
        /// Runs one DELETE per number under locker, removing every row with that number; a null
        /// number is bound as an empty string. If a statement throws, the remaining numbers are
        /// skipped, rows already removed stay removed, and the error is logged.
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
                        cmd.CommandText = "DELETE FROM  " + TableName() + " WHERE no = @No";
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
        /// Deletes all rows whose stored date text equals date, under locker. Errors are logged and
        /// not rethrown.
        /// </summary>
        public void DeleteByDate(string date="")
        {
            try
            {
                lock (locker)
                {
                    var conn = GetConn();
                    var sql = "DELETE FROM  " + TableName() + " WHERE date = @Date";
                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@Date", date);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e,  "DeleteByDate异常："+"删除日期为：" + date);
                
            }
            
        }
        
         /// <summary>
         /// Removes every row in the table under locker. Errors are logged and not rethrown.
         /// </summary>
         public void DeleteAllData()
        {
            try
            {
                lock (locker)
                {
                    var conn = GetConn();
                    var sql = "DELETE FROM  " + TableName();
                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "DeleteAllData异常：" );
                
            }
            
        }
         
     
    }
}
