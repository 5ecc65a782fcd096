/*
 * Caches shop member records in save_shop_vipinfo, keyed by vip_no, with each member stored as
 * Base64-encoded JSON. Insert upserts a batch in one REPLACE statement. QueryOrderByVipNo fetches
 * one member by exact number, and FurryQueryOrderByVipNo does a substring search. Both reads hold
 * locker, while DeleteTableData and Insert do not.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Ride.module.member.model;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public class SaveShopVipInfoDao : BaseDBHelper<Member>
    {
        public override string TableName()
        {
            return "save_shop_vipinfo";
        }

        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            // vip_no is the primary key, and the REPLACE in Insert uses it to overwrite existing
            // members.
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() + "(vip_no text primary key, member_info text);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// 删除表数据
        /// </summary>
        public void DeleteTableData()
        {
            var conn = GetConn();
            string sql = "DELETE FROM " + TableName();
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// 根据会员号查询会员信息
        /// </summary>
        /// <param name="vipno"></param>
        /// <returns></returns>
        public Member QueryOrderByVipNo(string vipno="")
        {
            lock (locker)
            {
                var conn = GetConn();
                // res starts as an empty Member, so a number with no row returns that empty object
                // rather than null.
                Member res = new Member();
                string sql = "select * from " + TableName() + " where vip_no = @VipNo LIMIT 1";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@VipNo", vipno ?? "");

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        res = JsonUtils.FromJson<Member>(Base64Utils.decode(reader.GetString(1)));
                        break;
                    }

                    return res;
                }
            } 
        }
        
        
        
        public List<Member> FurryQueryOrderByVipNo(string vipno="")
        {
            lock (locker)
            {
                var conn = GetConn();
                List<Member> res = new List<Member>();
                // LIMIT 20 caps the matches. There is no ORDER BY, so which 20 come back is left
                // to SQLite.
                string sql = "select * from " + TableName() + " where vip_no like @VipNo LIMIT 20";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // Wraps the input for a substring match, so "123" becomes "%123%" and matches any
                // vip_no containing 123. A null vipno concatenates to "%%", which matches every
                // row with a vip_no, and any % or _ inside vipno act as LIKE wildcards.
                cmd.Parameters.AddWithValue("@VipNo", "%" + vipno + "%");

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        res.Add(JsonUtils.FromJson<Member>(Base64Utils.decode(reader.GetString(1)))); 
                    }
                    return res;
                }
            } 
        }
        
        
        
         public override void Insert(params Member[] content)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            var index = 0;
            // Each member adds its own numbered parameters and a values group. For two members
            // this yields "( @VipNo0,@Info0),( @VipNo1,@Info1)," before the trailing comma is
            // removed.
            var sql = content.Aggregate("",
                (current, m) =>
                {
                    var i = index++;
                    cmd.Parameters.AddWithValue("@VipNo" + i, m.vip_no ?? "");
                    cmd.Parameters.AddWithValue("@Info" + i, Base64Utils.encode(JsonUtils.ToJson(m)));
                    return current + "( @VipNo" + i + ",@Info" + i + "),";
                });
            // Drops the trailing comma. An empty array leaves an empty string, and nothing is
            // written.
            if (sql.Length == 0) return;
            sql = sql.Remove(sql.Length - 1);
            // One statement writes the whole batch, and any row whose vip_no already exists is
            // replaced.
            cmd.CommandText = "REPLACE INTO " + TableName() + " (vip_no,member_info) VALUES" + sql;
            cmd.ExecuteNonQuery();
        }
         
        public override  void Insert(List<Member> list)
        {
            Insert(list.ToArray());
        } 
         
    }
}
