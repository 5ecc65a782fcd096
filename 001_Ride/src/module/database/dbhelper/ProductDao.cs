/*
 * Stores product JSON strings in product_json, one row each, Base64-encoded on write and decoded
 * on read. Insert appends rows and QueryAll returns every stored string. Neither method takes the
 * shared locker.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public class ProductDao : BaseDBHelper<string>
    {
        public override string TableName()
        {
            return "product_json";
        }

        public override  void CreateTableIfNoExists()
        {
            var conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(id integer  primary key autoincrement, content text);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        public List<string> QueryAll()
        {
            var conn = GetConn();
            List<string> res = new List<string>();
            // Only the content column is read. There is no ORDER BY, so the row order is left to
            // SQLite.
            string sql = "select content from " + TableName();
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string content = reader.GetString(0);
                    string content2 = Base64Utils.decode(content);
                     
                    res.Add(content2);
                }

                return res;
            }
        }

        public override void Insert(params string[] content)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            foreach (var item in content)
            {
                // Each string is Base64-encoded before storage and QueryAll decodes it, so callers
                // get the same text back.
                string content2base64 = Base64Utils.encode(item);
                
                // The id is autoincremented, so inserting the same string twice stores two rows.
                cmd.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES(@Content)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Content", content2base64 ?? "");
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Forwards to the params overload; a null list throws on ToArray.
        /// </summary>
        public override void Insert(List<string> list)
        {
            Insert(list.ToArray());
        }
    }
}
