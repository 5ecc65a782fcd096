/*
 * Stores log entries for viewed order details, reusing OpLogDao with its own table keyed by
 * flag_id. Each entry is written as JSON passed through Base64Utils.encode, with sync_flag set to
 * 0. ReadRecord rebuilds an OpLogModel and restores flag_id, date and sync_flag from their own
 * columns. SetUploadFlag and SetSyncFlag mark entries as uploaded by setting sync_flag to 1. An
 * index on (date, sync_flag) is created together with the table.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Ride.module.order.model;
using Ride.module.shop.model;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    /// <summary>
    /// 查看订单详情日志
    /// </summary>
    public class OpDetailLogDao : OpLogDao
    {
        public OpDetailLogDao()
        {

        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName()
                + "(flag_id varchar  primary key ,sync_flag int, date date ,content varchar);";
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();

            // IF NOT EXISTS lets this run on every start. In SQLite index names are unique across
            // the whole database, so an existing index named idx_date on another table would make
            // this statement do nothing.
            string index_uniq = " create index IF NOT EXISTS  idx_date  on " + TableName() + " (date,sync_flag);";
            cmd = new SQLiteCommand(index_uniq, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The column values overwrite whatever the JSON held. sync_flag changes in its own column
        /// after insert, while the JSON keeps the insert-time state.
        /// </summary>
        protected override OpLogModel ReadRecord(SQLiteDataReader reader)
        {
            string flag_id = reader.GetString(0);
            int sync_flag = reader.GetInt32(1);
            string date = reader.GetString(2);
            string json = reader.GetString(3);
            json = Base64Utils.decode(json);
            OpLogModel m = JsonUtils.FromJson<OpLogModel>(json, false);
            m.flag_id = flag_id;
            m.date = date;
            m.sync_flag = sync_flag;
            return m;
        }

        public override void Insert(params OpLogModel[] modelList)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);

            foreach (OpLogModel m in modelList)
            {
                string json = JsonUtils.ToJson(m);
                json = Base64Utils.encode(json);

                // sync_flag is fixed at 0 in the SQL, so new entries start as not uploaded. A
                // flag_id that is already stored is rejected by the primary key.
                cmd.CommandText = "INSERT INTO  " + TableName() + " (flag_id,sync_flag,date,content)  VALUES(@flag_id,0,@date,@content)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@flag_id", $"{m.flag_id}");
                cmd.Parameters.AddWithValue("@date", $"{m.date}");
                cmd.Parameters.AddWithValue("@content", $"{json}");
                cmd.ExecuteNonQuery();
            }
        }

        public void SetUploadFlag(List<OpLogModel> list)
        {
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            List<string> names = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                string name = "@flag_id" + i;
                names.Add(name);
                cmd.Parameters.AddWithValue(name, $"{list[i].flag_id}");
            }
            cmd.CommandText = "update "
                + TableName()
                + " set 'sync_flag' = 1 where flag_id in ("
                + string.Join(",", names) + ")";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 上传-设置flag
        /// </summary>
        /// <param name="ids">号列表，逗率隔</param>
        public void SetSyncFlag(string ids)
        {
            // Trim removes leading and trailing commas, for example ",a,b," becomes "a,b". The
            // remaining text goes into the IN list as written, so each id must already be written
            // as a SQL literal.
            ids = ids.Trim(',');
            SQLiteConnection conn = GetConn();
            SQLiteCommand cmd;
            cmd = new SQLiteCommand(conn);
            cmd.CommandText = "update "
                + TableName()
                + " set 'sync_flag' = 1 where flag_id in ("
                + ids + ")";
            cmd.ExecuteNonQuery();
        }

        public override string TableName()
        {
            return "op_detail_log";
        }
    }

}
