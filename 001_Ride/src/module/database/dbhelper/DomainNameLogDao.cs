/*
 * Records domain request log entries in the domain_name_log_dao SQLite table and reads them back.
 * Insert writes a batch as one multi-row REPLACE with numbered parameters per row, and QueryAll
 * returns every stored entry as a DomainNameLog while holding the shared locker.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using Ride.util;
using Ride.net.RestCsharp;

namespace Ride.module.database.dbhelper
{
    public class DomainNameLogDao : BaseDBHelper<DomainNameLog>
    {
        public override string TableName()
        {
            return "domain_name_log_dao";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // id autoincrements and every other column is text, create_time included, so entries
            // keep whatever string the caller supplies.
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement,type text, desc text, domain text,request_url text,pool text,create_time text);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Single multi-row statement with six parameters per row. An empty array writes nothing,
        /// and very large batches can exceed SQLite's parameter limit.
        /// </summary>
        public override void Insert(params DomainNameLog[] content) {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            String joinStr = "";
            for (int i = 0; i < content.Length; i++)
            {
                DomainNameLog m = content[i];
                // Row i binds @type{i} through @create_time{i}; e.g. two entries bind twelve
                // parameters and produce two value groups.
                joinStr += string.Format("( @type{0},@desc{0},@domain{0},@request_url{0},@pool{0},@create_time{0}),", i);
                command.Parameters.AddWithValue("@type" + i, m.type ?? "");
                command.Parameters.AddWithValue("@desc" + i, m.desc ?? "");
                command.Parameters.AddWithValue("@domain" + i, m.domain ?? "");
                command.Parameters.AddWithValue("@request_url" + i, m.request_url ?? "");
                command.Parameters.AddWithValue("@pool" + i, m.pool ?? "");
                command.Parameters.AddWithValue("@create_time" + i, m.create_time ?? "");
            }
            if (joinStr.Length == 0) return;
            joinStr = joinStr.Remove(joinStr.Length - 1);
            // With no id supplied and no unique column besides it, REPLACE adds each entry as a
            // new row rather than overwriting one.
            command.CommandText = "REPLACE INTO " + TableName()
                                  + " (type,desc,domain,request_url,pool,create_time) VALUES" + joinStr;
            command.ExecuteNonQuery();
        }

        public override void Insert(List<DomainNameLog> list)
        {
            // Converts the list and forwards it to the array Insert, so the same empty-batch rule
            // applies.
            Insert(list.ToArray());
        }

        public List<DomainNameLog> QueryAll() {
            lock (locker) {
                SQLiteConnection conn = GetConn();
                List<DomainNameLog> results = new List<DomainNameLog>();
                String sql = "SELECT * FROM " + TableName();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) {
                        // Column order follows the CREATE statement: id, type, desc, domain,
                        // request_url, pool, create_time. Rows written by Insert hold empty
                        // strings instead of NULL, so these reads find text.
                        DomainNameLog information = new DomainNameLog {
                            id = reader.GetInt32(0),
                            type = reader.GetString(1),
                            desc = reader.GetString(2),
                            domain = reader.GetString(3),
                            request_url = reader.GetString(4),
                            pool = reader.GetString(5),
                            create_time = reader.GetString(6),
                        };
                        results.Add(information);
                    }
                    return results;
                }
            }
        }
    }
}
