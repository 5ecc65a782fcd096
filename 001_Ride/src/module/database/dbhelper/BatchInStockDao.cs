/*
 * Stores products in the batch_in_stock SQLite table, one row per bar code, with the whole product
 * kept as Base64-encoded JSON in the content column. Insert and UpData serialise a Product as JSON
 * and then Base64, and Query reverses both steps, so the two encodings must stay in step. Query,
 * UpData and Delete hold the shared locker while they run; Insert takes no lock here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ride.module.order.model;
using Ride.util;
using Ride.module.product.model;

using System.Data.SQLite;

namespace Ride.module.database.dbhelper
{
    public class BatchInStockDao : BaseDBHelper<Product>
    {
        public override string TableName()
        {
            return "batch_in_stock";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // bar_code is the primary key, so at most one row exists per code; a product with a
            // null bar_code is keyed by the empty string.
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(bar_code varchar primary key, content varchar);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

        public override void Insert(params Product[] modelList)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            foreach (Product model in modelList) {
                String content = Base64Utils.encode(JsonUtils.ToJson(model));
                // REPLACE removes any row with the same bar_code before inserting, so inserting a
                // product twice keeps only the latest content.
                command.CommandText = "REPLACE INTO  " + TableName()
                    + " (bar_code,content)  VALUES(@bar_code,@content)";
                // The one command is reused for every product, so the previous product's
                // parameters are cleared before the next ones are bound.
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@bar_code", model.bar_code ?? "");
                command.Parameters.AddWithValue("@content", content);
                command.ExecuteNonQuery();
            }
        }

        public void UpData(Product product) {
            lock (locker) {
                SQLiteConnection conn = GetConn();
                String content = Base64Utils.encode(JsonUtils.ToJson(product));
                // Only the content changes; if no row has this bar_code nothing is written and no
                // error arises.
                String sql = "UPDATE " + TableName() + " SET content = @content WHERE bar_code = @bar_code";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                command.Parameters.AddWithValue("@content", content);
                command.Parameters.AddWithValue("@bar_code", product.bar_code ?? "");
                command.ExecuteNonQuery();
            }

        }

        public  List<Product> Query(String where = null)
        {
            lock (locker) {
                List<Product> list = new List<Product>();
                string sql = "select * from " + TableName();
                // where is raw SQL appended as is, e.g. Query("bar_code = '6901'") runs "select *
                // from batch_in_stock where bar_code = '6901'"; a null where returns every row.
                if (where != null) sql += " where " + where;
                SQLiteCommand command = new SQLiteCommand(sql, GetConn());
                using (SQLiteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                {
                    // Column 1 is content; column 0 is not read, and the product is rebuilt only
                    // from the decoded JSON.
                    String content = reader.GetString(1);
                    Product model = JsonUtils.FromJson<Product>(Base64Utils.decode(content), false);
                    list.Add(model);
                }
                return list;
            }
        }

        public void Delete(String bar_code)
        {
            lock (locker) {
                string sql = "delete from " + TableName() + " where bar_code = (@bar_code)";
                SQLiteCommand command = new SQLiteCommand(sql, GetConn());
                // A null bar code deletes the row keyed by the empty string, which is where Insert
                // stores products with null codes.
                command.Parameters.AddWithValue("@bar_code", bar_code ?? "");
                command.ExecuteNonQuery();
            }
        }
    }
}
