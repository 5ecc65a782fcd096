/*
 * Holds products in the invwetory_adjust SQLite table, one row per bar code, with each product
 * stored as Base64-encoded JSON. Insert and UpData encode a Product as JSON and then Base64, and
 * Query reverses both steps, so the two formats must match. Query, UpData and Delete run under the
 * shared locker.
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
    public class InventoryAdjustDao : BaseDBHelper<Product>
    {
        public override string TableName()
        {
            return "invwetory_adjust";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // bar_code is the primary key; a null code is stored as the empty string, so only one
            // product without a code can exist.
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
                // A plain INSERT fails with a constraint error when the bar_code already exists;
                // earlier products in the array stay written and later ones are not attempted.
                // Changing a stored product goes through UpData.
                command.CommandText = "INSERT INTO  " + TableName()
                    + " (bar_code,content)  VALUES(@bar_code,@content)";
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
                // Rewrites only the content of an existing row; a bar_code with no row changes
                // nothing.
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
                if(where != null)
                {
                    // where is raw SQL appended after the keyword; a null where returns all rows.
                    sql += " where " + where;
                }
                SQLiteCommand command = new SQLiteCommand(sql, GetConn());
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 1 holds the encoded product, and the product is rebuilt from it
                        // alone.
                        String content = reader.GetString(1);
                        Product model = JsonUtils.FromJson<Product>(Base64Utils.decode(content), false);
                        list.Add(model);
                    }
                }
                return list;
            }
        }

        public void Delete(String bar_code)
        {
            lock (locker) {
                string sql = "delete from " + TableName() + " where bar_code = (@bar_code)";
                SQLiteCommand command = new SQLiteCommand(sql, GetConn());
                // A null code targets the empty-string key that Insert uses for products with null
                // bar codes.
                command.Parameters.AddWithValue("@bar_code", bar_code ?? "");
                command.ExecuteNonQuery();
            }
        }
    }
}
