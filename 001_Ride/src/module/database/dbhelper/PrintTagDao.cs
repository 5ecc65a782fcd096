/*
 * Caches print tag lists as JSON in the printer_tag table, keyed by each list's id. Insert upserts
 * whole lists, and QueryPrintTagById reads one back by id and parses the stored JSON. Neither
 * method takes the shared locker.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Newtonsoft.Json;
using Ride.net.result;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public class PrintTagDao : BaseDBHelper<PrintTagList>
    {
        public override string TableName()
        {
            return "printer_tag";
        }



        public override  void CreateTableIfNoExists()
        {
            var conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(id integer primary key,content text);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }
        
        
        /// <summary>
        /// Returns the parsed list for the first matching row, or null when no row matches. The
        /// loop returns on its first row, so it works as a single check. A null id is bound as an
        /// empty string.
        /// </summary>
        public PrintTagList QueryPrintTagById(string id)
        {
            var conn = GetConn();
            
            string sql = "SELECT * FROM " + TableName() + " WHERE id = @Id  LIMIT 1";
             
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@Id", id ?? "");

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string content = reader.GetString(1);
                    return JsonUtils.FromJson<PrintTagList>(content);;
                }

                return null;
            }
        }


        public override void Insert(params PrintTagList[] content)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            foreach (var printTag  in content)
            {
                // REPLACE INTO works on the id primary key, so writing a list whose id already
                // exists overwrites that row rather than adding another.
                cmd.CommandText = "REPLACE INTO  " + TableName() + " (id,content)  VALUES (@Id,@Content)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Id", printTag.id);
                cmd.Parameters.AddWithValue("@Content", JsonUtils.ToJson(printTag));
                cmd.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Forwards to the params overload; a null list throws on ToArray.
        /// </summary>
        public void Insert(List<PrintTagList> list)
        {
            Insert(list.ToArray());
        }
    }
}
