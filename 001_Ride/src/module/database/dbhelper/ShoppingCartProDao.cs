/*
 * Keeps pending orders for each staff member in SQLite, with each row holding a product list as
 * Base64-encoded JSON. InsertByStaffNo encodes and inserts, QueryByStaffNo decodes the rows for
 * one staff number, and DeleteByStaffNo removes every row for the given numbers. UpdateByStaffNo
 * replaces a staff member's rows with one serialized list of OrderPro. QueryAll returns
 * content_json exactly as stored, without Base64 decoding.
 */
using Newtonsoft.Json;
using Ride.module.order.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 聚合单dao
    /// </summary>
    public class ShoppingCartProDao : BaseDBHelper<String>
    {

        public override String TableName()
        {
            return "shopping_cart_pro";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // Column order (id, staff_no, content_json) matters because QueryByStaffNo reads
            // content by position from select *.
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement,staff_no text, content_json text);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }


        public override void Insert(params String[] content)
        {
            base.Insert(content);
        }

        /// <summary>
        /// Selects the content_json column of every row.
        /// </summary>
        public List<String> QueryAll()
        {
            SQLiteConnection conn = GetConn();
            List<String> list = new List<string>();
            String sql = "select content_json from " + TableName();
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    String content = reader.GetString(0);
                    list.Add(content);
                }
            }
            return list;
        }

        /// <summary>
        /// 查询挂单的
        /// </summary>
        /// <param name="staffNo"></param>
        /// <returns></returns>
        public List<String> QueryByStaffNo(String staffNo)
        {
            // A null or empty staff number returns null, not an empty list, so callers have to
            // check for null.
            if (string.IsNullOrEmpty(staffNo)) return null;
            SQLiteConnection conn = GetConn();
            List<String> list = new List<string>();
            String sql = "select * from " + TableName() + " where staff_no = @staff_no";

            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.Parameters.AddWithValue("@staff_no", staffNo);
            var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Column 2 of select * is content_json in this table's layout; the FieldCount
                // check skips the read if fewer columns come back.
                if (reader.FieldCount > 2)
                {
                    String content = reader.GetString(2);
                    list.Add(Base64Utils.decode(content));
                }
            }
            return list;
        }

        /// <summary>
        /// 指定店员插入挂单
        /// </summary>
        /// <param name="staffNo"></param>
        /// <param name="content"></param>
        public void InsertByStaffNo(String staffNo, params String[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            // Each string becomes its own row, so passing none inserts nothing. A null staffNo is
            // stored as "".
            foreach (var str in content)
            {
                String content2 = Base64Utils.encode(str);
                command.CommandText = "INSERT INTO  " + TableName() + " (staff_no,content_json)  VALUES(@staff_no,@content_json)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@staff_no", staffNo ?? "");
                command.Parameters.AddWithValue("@content_json", content2 ?? "");
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 删除挂单
        /// </summary>
        /// <param name="staffNo"></param>
        public void DeleteByStaffNo(params String[] staffNo)
        {
            SQLiteConnection conn = GetConn();
            // A null staff number matches rows stored with "", which is what InsertByStaffNo
            // writes for a null staffNo.
            foreach (var sno in staffNo)
            {
                SQLiteCommand command = new SQLiteCommand(conn);
                command.CommandText = "DELETE FROM  " + TableName() + " WHERE staff_no = @staff_no";
                command.Parameters.AddWithValue("@staff_no", sno ?? "");
                command.ExecuteNonQuery();
            }
        }

        public void UpdateByStaffNo(String staffNo, List<OrderPro> pros)
        {
            // A null list leaves the existing rows untouched. Delete and insert are separate
            // statements, so if the insert fails the staff member is left with no rows.
            if (pros == null) return;
            DeleteByStaffNo(staffNo);
            String jsonString = JsonUtils.ToJson(pros);
            InsertByStaffNo(staffNo, jsonString);
        }
    }
}
