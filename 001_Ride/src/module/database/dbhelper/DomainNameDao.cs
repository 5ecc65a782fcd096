/*
 * Keeps request domains in the domain_name_dao SQLite table, each with a protocol, an is_active
 * flag stored as text and an integer weight. Insert writes a whole batch in one multi-row
 * statement, ChangeActiveStatus marks one row inactive by id, and the query methods read rows back
 * as HttpRequestInfo, split into active and inactive lists ordered by weight. Reads and the status
 * change hold the shared locker; Insert runs without it here.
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
    public class DomainNameDao : BaseDBHelper<HttpRequestInfo>
    {
        public override string TableName()
        {
            return "domain_name_dao";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            // id is the only key, so two rows may carry the same domain.
            String sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(id integer  primary key autoincrement,protocol text, domain text, is_active text,weight integer);";
            SQLiteCommand command = new SQLiteCommand(sql, conn);
            command.ExecuteNonQuery();
        }

        public override void Insert(params HttpRequestInfo[] content)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            String joinStr = "";
            for (int i = 0; i < content.Length; i++)
            {
                HttpRequestInfo m = content[i];
                // Each element gets its own numbered parameter set; two elements give "(
                // @protocol0,@domain0,@is_active0,@weight0),(
                // @protocol1,@domain1,@is_active1,@weight1)," before the trailing comma is
                // removed.
                joinStr += string.Format("( @protocol{0},@domain{0},@is_active{0},@weight{0}),", i);
                command.Parameters.AddWithValue("@protocol" + i, m.protocol ?? "");
                command.Parameters.AddWithValue("@domain" + i, m.domain ?? "");
                command.Parameters.AddWithValue("@is_active" + i, m.is_active ?? "");
                command.Parameters.AddWithValue("@weight" + i, m.weight);
            }
            // Strips the trailing comma. An empty array leaves an empty string here, and
            // nothing is written.
            if (joinStr.Length == 0) return;
            joinStr = joinStr.Remove(joinStr.Length - 1);
            // id is not supplied and no other column is unique, so REPLACE finds no conflicting
            // row here and every element becomes a new row.
            command.CommandText = "REPLACE INTO " + TableName()
                                  + " (protocol,domain,is_active,weight) VALUES" + joinStr;
            command.ExecuteNonQuery();
        }

        public override void Insert(List<HttpRequestInfo> list)
        {
            // Converts the list to an array and reuses the batch insert; an empty list writes
            // nothing.
            Insert(list.ToArray());
        }

        public void ChangeActiveStatus(int id)
        {
            lock (locker)
            {
                var conn = GetConn();
                var command = new SQLiteCommand(conn)
                {
                    CommandText = string.Format("UPDATE {0} SET is_active = '0' WHERE id = '{1}'" , TableName() , id)
                };
                command.ExecuteNonQuery();
            }
        }

        public List<HttpRequestInfo> QueryAll() {
            lock (locker) {
                SQLiteConnection conn = GetConn();
                List<HttpRequestInfo> results = new List<HttpRequestInfo>();
                String sql = "SELECT * FROM " + TableName();
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) {
                        // Insert replaces null fields with the empty string, so rows it wrote hold
                        // no NULLs for these GetString calls to meet.
                        HttpRequestInfo information = new HttpRequestInfo {
                            id = reader.GetInt32(0),
                            protocol = reader.GetString(1),
                            domain = reader.GetString(2),
                            is_active = reader.GetString(3),
                            weight = reader.GetInt32(4),
                        };
                        results.Add(information);
                    }
                    return results;
                }
            }
        }

        /// <summary>
        /// 查询域名对象为激活状态 is_active = 1
        /// </summary>
        /// <returns></returns>
        public List<HttpRequestInfo> QueryDomainNameForActive() {
            lock (locker) {
                SQLiteConnection conn = GetConn();
                List<HttpRequestInfo> results = new List<HttpRequestInfo>();
                // is_active has text affinity, so SQLite compares the literal 1 as the text '1':
                // only rows stored as '1' match, highest weight first, e.g. weights 10 and 30 come
                // back as 30 then 10.
                String sql = "SELECT * FROM " + TableName() + " where is_active = 1 ORDER BY weight DESC";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) {
                        results.Add(new HttpRequestInfo {
                            id = reader.GetInt32(0),
                            protocol = reader.GetString(1),
                            domain = reader.GetString(2),
                            is_active = reader.GetString(3),
                            weight = reader.GetInt32(4),
                        });
                    }
                    return results;
                }
            }
        }

        public List<HttpRequestInfo> QueryDomainNameForNotActive() {
            lock (locker)
            {
                SQLiteConnection conn = GetConn();
                List<HttpRequestInfo> results = new List<HttpRequestInfo>();
                // The complement of the active query: '0' from ChangeActiveStatus, the empty
                // string from a null flag and any other value all land here, again sorted by
                // weight descending.
                String sql = "SELECT * FROM " + TableName() + " where is_active != 1 ORDER BY weight DESC";
                SQLiteCommand command = new SQLiteCommand(sql, conn);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) {
                        results.Add(new HttpRequestInfo {
                            id = reader.GetInt32(0),
                            protocol = reader.GetString(1),
                            domain = reader.GetString(2),
                            is_active = reader.GetString(3),
                            weight = reader.GetInt32(4),
                        });
                    }
                    return results;
                }
            }
        }
    }
}
