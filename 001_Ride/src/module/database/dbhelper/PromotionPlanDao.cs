/*
 * Stores promotion plans in promotion_plan, with each row's content Base64-encoded. Update
 * replaces the stored data through DeleteAll followed by Insert. Query returns each row with its
 * id and decoded content. Update, Insert and Query take no lock of their own.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.module.database.tablemodel;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public  class PromotionPlanDao: BaseDBHelper<PromotionPlanTableModel>
    {
        public override string TableName()
        {
            return "promotion_plan";
        }

        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(id integer  primary key autoincrement,content text);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }
        public void Update(PromotionPlanTableModel model)
        {
            // A null model leaves the existing rows untouched, because it returns before
            // DeleteAll.
            if (model == null) return;
            // DeleteAll and Insert are separate calls, so a failure in Insert comes after the old
            // rows have already been handed to DeleteAll.
            DeleteAll();
            Insert(model);
        }
        public override void Insert(params PromotionPlanTableModel[] content)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            foreach (var item in content)
            {
                // Only the content field is stored; the id comes from the autoincrement column.
                string content2base64 = Base64Utils.encode(item.content);
                cmd.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES(@Content)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Content", content2base64 ?? "");
                cmd.ExecuteNonQuery();
            }
        }
        public override  void Insert(List<PromotionPlanTableModel> list)
        {
            Insert(list.ToArray());
        }
        public List<PromotionPlanTableModel> Query()
        {
            var conn = GetConn();
            List<PromotionPlanTableModel > res = new List<PromotionPlanTableModel>();
            string sql = "select * from " + TableName();
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            while (reader.Read())
            {
                // Columns are read by index: 0 is the id and 1 is the Base64 content, which is
                // decoded before the model is added.
                PromotionPlanTableModel model = new PromotionPlanTableModel();
                model.id = reader.GetInt32(0);
                model.content = reader.GetString(1);
                model.content = Base64Utils.decode(model.content); 
                res.Add(model);
            }

            return res;
        }
    }
}
