/*
 * Holds promotion activity content in promotion_activity, with each row's content Base64-encoded.
 * Update swaps the stored data for one model by calling DeleteAll and then Insert. Query reads
 * every row back with its id and decoded content. Update, Insert and Query take no lock of their
 * own.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.module.database.tablemodel;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public class PromotionActivityDao: BaseDBHelper<PromotionActivityTableModel>
    {
        public override string TableName()
        {
            return "promotion_activity";
        }

        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(id integer  primary key autoincrement,content text);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }
        public void Update(PromotionActivityTableModel model)
        {
            // A null model returns before DeleteAll runs, so the stored rows are left in place.
            if (model == null) return;
            // DeleteAll runs first and Insert second as separate calls, so if Insert throws,
            // DeleteAll has already run.
            DeleteAll();
            Insert(model);
        }
        public override void Insert(params PromotionActivityTableModel[] content)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            foreach (var item in content)
            {
                // Only item.content is stored; the id comes from the autoincrement column.
                string content2base64 = Base64Utils.encode(item.content);
                cmd.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES(@Content)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Content", content2base64 ?? "");
                cmd.ExecuteNonQuery();
            }
        }
        public override  void Insert(List<PromotionActivityTableModel> list)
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
            {
                while (reader.Read())
                {
                    // Rows are returned as PromotionPlanTableModel objects, filled with column 0
                    // as id and column 1 as content.
                    PromotionPlanTableModel model = new PromotionPlanTableModel
                    {
                        id = reader.GetInt32(0),
                        content = reader.GetString(1)
                    };
                    model.content = Base64Utils.decode(model.content);
                    res.Add(model);
                }
            }
            return res;
        }
    }
}
