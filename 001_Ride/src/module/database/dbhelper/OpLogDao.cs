/*
 * Keeps operation-log models in the op_log SQLite table, one row per flag_id, with the whole model
 * stored as Base64-encoded JSON in content. Insert writes rows. Query reads them a page at a time,
 * and ReadRecord rebuilds each model from its row. Delete removes a batch by flag_id. Query and
 * Delete hold the shared locker while they run, and Insert does not.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.module.shop.model;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OpLogDao : BaseDBHelper<OpLogModel>
    {
        public OpLogDao() : base() { }
        public override string TableName()
        {
            return "op_log";
        }

        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(flag_id varchar primary key ,content varchar);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
              
        }

        public override void Insert(params OpLogModel[] modelList)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            foreach (var item in modelList)
            {
                // The model is serialized whole, flag_id included, and then Base64-encoded;
                // ReadRecord reverses both steps.
                string content2base64 = Base64Utils.encode(JsonUtils.ToJson(item));
                // This is a plain INSERT, so a flag_id already in the table makes SQLite throw.
                // That includes a second empty id from a null flag_id. Rows written in earlier
                // loop passes stay written.
                cmd.CommandText = "INSERT INTO  " + TableName() + " (flag_id,content) VALUES (@FlagId,@Content)";
                // One command is reused for every item, so the previous item's parameters are
                // cleared before binding.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@FlagId", item.flag_id ?? "");
                cmd.Parameters.AddWithValue("@Content", content2base64 ?? "");
                cmd.ExecuteNonQuery();
            }
        }

        public List<OpLogModel> Query(int limit = 500, int offset = 0, string where = null)
        {
            lock (locker)
            {
                List<OpLogModel> res = new List<OpLogModel>();
                string sql = "select * from " + TableName() ;
                if (where != null)
                {
                    // where is raw SQL text placed after WHERE, so callers must pass a complete
                    // condition.
                    sql += " where " + where;
                }
                // With the defaults this appends " limit 500 offset 0", which is the first page of
                // up to 500 rows.
                sql += string.Format(" limit {0} offset {1}", limit, offset);
                SQLiteCommand cmd = new SQLiteCommand(sql, GetConn());

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    OpLogModel obj = ReadRecord(reader);
                    res.Add(obj);
                }
                return res;
            }
        }

        protected virtual OpLogModel ReadRecord(SQLiteDataReader reader)
        {
            string flagId = reader.GetString(0);
            string content = reader.GetString(1);
            OpLogModel model = JsonUtils.FromJson<OpLogModel>(Base64Utils.decode(content), false);
            // flag_id is taken from the key column, so the returned model carries the row key even
            // if the JSON held another value.
            model.flag_id = flagId;
            return model;
        }
        
        
        public void Delete(List<OpLogModel> list)
        {
            lock (locker)
            {
                var keysstr = "";
                var keys = new List<string>();
                if (list != null)
                {
                    foreach (var kv in list)
                    {
                        if (!string.IsNullOrEmpty(kv.flag_id))
                        {
                            // Placeholders are numbered by how many ids have been kept. For three
                            // models where the second has an empty flag_id, this builds
                            // "@key0,@key1," bound to the first and third ids.
                            keysstr += "@key" + keys.Count + ",";
                            keys.Add(kv.flag_id);
                        }
                    }
                }

                // With a null list, an empty list or only empty ids, the method returns before any
                // SQL runs.
                if (keysstr.Length == 0)
                    return;
                keysstr = keysstr.Substring(0, keysstr.Length - 1);
                // 创建一个SQL命令对象
                string sql = "delete from " + TableName() + " where flag_id in (" + keysstr + ")";

                SQLiteCommand cmd = new SQLiteCommand(sql, GetConn());
                for (var i = 0; i < keys.Count; i++)
                {
                    cmd.Parameters.AddWithValue("@key" + i, keys[i]);
                }

                // 执行SQL命令，并获取影响的行数
                int rows = cmd.ExecuteNonQuery();
                // list.Count includes entries skipped for an empty flag_id, so those entries, like
                // ids not in the table, lead to the warning.
                if (rows != list.Count)
                {
                    LogHelper.Warn("删除条数不一致");
                }
            }
        }
    }
}
