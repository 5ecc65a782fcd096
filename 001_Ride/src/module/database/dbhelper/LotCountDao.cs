/*
 * Keeps one row per product bar code in a SQLite table. Each row stores the whole Product as JSON
 * passed through Base64Utils.encode. Insert adds new rows, and UpData replaces the stored content
 * for an existing bar code. Query decodes rows back into Product objects and accepts an optional
 * WHERE condition. Delete removes a row by bar code. UpData, Query and Delete hold the inherited
 * locker; Insert does not.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.module.product.model;
using Ride.util;
namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// bar_code is the primary key, so a plain INSERT of a bar code already stored is rejected by
    /// SQLite. Existing rows change through UpData.
    /// </summary>
    public class LotCountDao : BaseDBHelper<Product>
    {
        /// <summary>
        /// 表名称
        /// </summary>
        /// <returns></returns>
        public override string TableName()
        {
            return "lot_count";
        }

        /// <summary>
        /// 如果专场统计信息 表不存在，那么创建本地专场统计信息表
        /// </summary>
        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName()
                + "(bar_code varchar primary key, content varchar);";
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        //添加
        public override void Insert(params Product[] modelList)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);

            foreach (Product m in modelList)
            {
                // The full Product is serialised, bar code included, before encoding.
                string json = JsonUtils.ToJson(m);
                string content = Base64Utils.encode(json);

                cmd.CommandText = "INSERT INTO  " + TableName() + " (bar_code,content)  VALUES(@bar_code,@content)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@bar_code", $"{m.bar_code}");
                cmd.Parameters.AddWithValue("@content", $"{content}");
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only the row whose bar_code equals product.bar_code changes. If no such row exists,
        /// nothing is written.
        /// </summary>
        public void UpData(Product product)
        {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();

                string json = JsonUtils.ToJson(product);
                string content = Base64Utils.encode(json);

                string sql = "UPDATE " + TableName() + " SET content = @content WHERE bar_code = @bar_code";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@content", $"{content}");
                cmd.Parameters.AddWithValue("@bar_code", $"{product.bar_code}");
                cmd.ExecuteNonQuery();
            }
        }

        public List<Product> Query(string where = null)
        {
            lock (locker)
            {
                List<Product> result = new List<Product>();

                string sql = "select * from " + TableName();

                // The where text follows "where" exactly as passed, for example "bar_code =
                // '123'". Callers supply a complete SQL condition.
                if (where != null)
                {
                    sql += " where " + where;
                }

                SQLiteCommand cmd = new SQLiteCommand(sql, GetConn());
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // Only column 1 (content) is read. The bar code comes back from the decoded
                    // JSON rather than from column 0.
                    string strProduct = reader.GetString(1);
                    Product product = JsonUtils.FromJson<Product>(Base64Utils.decode(strProduct), false);
                    result.Add(product);
                }

                return result;
            }
        }

        /// <summary>
        /// 根据条形码删除
        /// </summary>
        public void Delete(string bar_code)
        {
            lock (locker)
            {
                // Removes at most one row, since bar_code is the primary key. An unknown bar code
                // changes nothing.
                string sql = "delete from " + TableName() + " where bar_code = (@bar_code)";

                SQLiteCommand cmd = new SQLiteCommand(sql, GetConn());
                cmd.Parameters.AddWithValue("@bar_code", $"{bar_code}");
                cmd.ExecuteNonQuery();
            }

        }
    }

}
