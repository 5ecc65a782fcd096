/*
 * Saves exception orders to the exception_order SQLite table and loads them back. The content
 * field is Base64-encoded by Insert and decoded in QueryAll, so callers get back the text they
 * stored, while no, payNo and date stay plain text. DeleteByNo removes rows by order number and
 * logs instead of throwing on failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using Ride.util;
using Ride.module.order.model;

namespace Ride.module.database.dbhelper
{
    public class ExceptionOrdersDao : BaseDBHelper<ExceptionOrder>
    {
        public override string TableName(){
            return "exception_order";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // id autoincrements and no other column is unique, so one order number may appear in
            // several rows.
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement,no text, payNo text, content text,date text);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

          public List<ExceptionOrder> QueryAll()
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                List<ExceptionOrder> results = new List<ExceptionOrder>();
                string sql = "select * from " + TableName();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                using(SQLiteDataReader reader = command.ExecuteReader()) {
                    while(reader.Read()) {
                        ExceptionOrder ExceptionOrder = new ExceptionOrder();
                        ExceptionOrder.id = reader.GetInt32(0);
                        ExceptionOrder.no = reader.GetString(1);
                        ExceptionOrder.payNo = reader.GetString(2);
                        ExceptionOrder.content = reader.GetString(3);
                        ExceptionOrder.date = reader.GetString(4);
                        // content is first read as stored Base64 and then replaced by its decoded
                        // text, mirroring the encoding in Insert.
                        ExceptionOrder.content = Base64Utils.decode(ExceptionOrder.content);
                        results.Add(ExceptionOrder);
                    }
                    return results;
                }
            }
        }

        public override void Insert(params ExceptionOrder[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            foreach (ExceptionOrder ExceptionOrder in content){
                String contentStr = Base64Utils.encode(ExceptionOrder.content);
                // Plain INSERT with a fresh id: inserting the same order twice leaves two rows,
                // and DeleteByNo later removes both.
                command.CommandText = "INSERT INTO  " + TableName()
                    + " (no,payNo,content,date) "
                    + " VALUES(@no,@payNo,@content,@date)";
                // The command is reused across orders, so the previous order's parameters are
                // cleared before binding.
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@no", ExceptionOrder.no ?? "");
                command.Parameters.AddWithValue("@payNo", ExceptionOrder.payNo ?? "");
                command.Parameters.AddWithValue("@content", contentStr ?? "");
                command.Parameters.AddWithValue("@date", ExceptionOrder.date ?? "");
                command.ExecuteNonQuery();
            }
        }

        public override void Insert(List<ExceptionOrder> list)
        {
            Insert(list.ToArray());
        }

        public void DeleteByNo(params string[] nos)
        {
            try
            {
                lock (locker)
                {
                    SQLiteConnection conn = GetConn();
                    // One DELETE per number removes every row with that no; a null number matches
                    // rows whose no was stored as the empty string.
                    foreach (string no in nos)
                    {
                        SQLiteCommand command = new SQLiteCommand(conn)
                        {
                            CommandText = "DELETE FROM  " + TableName() + " WHERE no = @no"
                        };
                        command.Parameters.AddWithValue("@no", no ?? "");
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "DeleteExceptionOrderByNo异常："+JsonUtils.ToJson(nos));
            }
            
        }
    }
}
