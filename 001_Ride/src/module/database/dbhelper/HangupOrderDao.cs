/*
 * Stores hangup orders per staff number in the hangup_order table, each row holding JSON text.
 * UpdateByStaffNo replaces a staff member's saved orders by deleting every row for that number and
 * inserting one row with the serialised map, and QueryByStaffNo returns the raw rows, leaving the
 * JSON for the caller to parse. None of these methods take the shared locker.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using Ride.module.order.model.hanguporder;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public class HangupOrderDao : BaseDBHelper<HangupOrderTableModel>
    {
        public override string TableName(){
            return "hangup_order";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement,staff_no text, content_json text);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

        public List<HangupOrderTableModel> QueryByStaffNo(string staffNo) {
            // A null or empty staff number returns null rather than an empty list, so callers must
            // handle both results.
            if (string.IsNullOrEmpty(staffNo)) return null;
            SQLiteConnection conn = GetConn();
            List<HangupOrderTableModel> results = new List<HangupOrderTableModel>();
            string sql = "select * from " + TableName() + " where staff_no = @staff_no";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.Parameters.AddWithValue("@staff_no", staffNo);
            using (SQLiteDataReader reader = command.ExecuteReader())
            while (reader.Read()) {
                HangupOrderTableModel hangupOrderInfo = new HangupOrderTableModel();
                hangupOrderInfo.id = reader.GetInt32(0);
                hangupOrderInfo.staff_no = reader.GetString(1);
                hangupOrderInfo.content_json = reader.GetString(2);
                results.Add(hangupOrderInfo);
            }
            return results;
        }

        public override void Insert(params HangupOrderTableModel[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            foreach (HangupOrderTableModel staffInfo in content){
                // Plain INSERT with an autoincrement id; nothing in the table limits how many rows
                // one staff number has.
                command.CommandText = "INSERT INTO  " + TableName()
                    + " (staff_no,content_json) "
                    + " VALUES(@staff_no,@content_json)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@staff_no", staffInfo.staff_no ?? "");
                command.Parameters.AddWithValue("@content_json", staffInfo.content_json ?? "");
                command.ExecuteNonQuery();
            }
        }

        public override void Insert(List<HangupOrderTableModel> list)
        {
            Insert(list.ToArray());
        }

        public void DeleteByStaffNo(params string[] staffNo)
        {
            SQLiteConnection conn = GetConn();
            // Each number gets its own DELETE; a null number removes rows stored under the empty
            // string.
            foreach (string no in staffNo)
            {
                SQLiteCommand command = new SQLiteCommand(conn)
                {
                    CommandText = "DELETE FROM  " + TableName() + " WHERE staff_no = @staff_no"
                };
                command.Parameters.AddWithValue("@staff_no", no ?? "");
                command.ExecuteNonQuery();
            }
        }

        public void UpdateByStaffNo(string staffNo, Map<string, HangupOrder> hangupOrders)
        {
            // A null map leaves the staff member's existing rows untouched; an empty map still
            // replaces them with one row of empty-map JSON.
            if (hangupOrders == null) return;
            // Deleting first leaves a single row for this staff number once the insert below has
            // run.
            DeleteByStaffNo(staffNo);
            var jsonStr = JsonUtils.ToJson(hangupOrders);
            Insert(new HangupOrderTableModel(staffNo, jsonStr));
        }
    }
}
