/*
 * Base class for SQLite table helpers over Tentity rows. The constructor makes the database folder
 * and then has the derived helper create its table. Count, Delete, DeleteAll and Exists build SQL
 * against TableName() and run it on the connection from GetConn. GetConn caches one connection per
 * connection string from DbPath, opening it on first use and replacing it when it is found closed
 * or broken. The single-item and list Insert overloads both funnel into the params-array overload.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using Newtonsoft.Json; 
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public abstract class BaseDBHelper<Tentity> {

        public static string DB_NAME = "brabera_local.db";
        public static string DB_DIR = "database";

        /// <summary>
        /// Built once during static initialization, so a later change to DB_DIR never reaches this
        /// string; DbPath appends the file name to it on each call.
        /// </summary>
        public static string DATA_SOURCE = "Data Source =|DataDirectory|/" + DB_DIR;  
        /// <summary>
        /// A generic class has its static fields once per closed type, so each Tentity gets its own
        /// cache, keyed by the full connection string.
        /// </summary>
        private static readonly Map<string, SQLiteConnection> Connections = new Map<string, SQLiteConnection>();


        /// <summary>
        /// String literals are interned, so every closed BaseDBHelper&lt;T&gt; locks on this same
        /// object and all helpers take turns on it.
        /// </summary>
        protected static string locker = "db_locker";

        public abstract string TableName();

        public abstract void   CreateTableIfNoExists();
        

        /// <summary>
        /// CreateTableIfNoExists runs from this base constructor, before the derived constructor
        /// body, so an override must not rely on fields that body sets.
        /// </summary>
        protected BaseDBHelper() {
            if (!Directory.Exists( DB_DIR ) ) {
                Directory.CreateDirectory( DB_DIR );
            }
            lock (locker) {
                CreateTableIfNoExists();
            } 
        }

        protected SQLiteConnection GetConn() {
            lock (locker) { 
                string dbPath = DbPath(); 
                var conn = Connections.Get(dbPath);
                if (conn == null) {
                    conn = new SQLiteConnection(dbPath);
                    try {
                        conn.Open();
                    }
                    catch (Exception e) {
                        // After a failed Open the error is logged and the unopened connection is
                        // still cached and returned; its Closed state sends the next call into the
                        // reopen branch.
                        LogHelper.Error("打开数据库文件失败，路径："+dbPath + e.Message);
                         
                    }
                    Connections.Put(dbPath, conn, KeyAlreadyExistAction.REPLACE);
                } else {
                    if (conn.State == System.Data.ConnectionState.Closed || conn.State == System.Data.ConnectionState.Broken) {
                        try {
                            conn.Close();
                            conn = new SQLiteConnection(dbPath);
                            conn.Open();
                            Connections.Put(dbPath, conn, KeyAlreadyExistAction.REPLACE);
                        } catch (Exception e) { 
                            Console.WriteLine(e); 
                        } 
                    }
                }
               
                return conn;
            }
        }

        protected virtual string DbPath() {
            // The SHOP_ID setting from the "app" section is read on every call, so a change of
            // shop switches to another cached connection, for example "..._brabera_local.db".
            return DATA_SOURCE + "/" + Config.get("SHOP_ID","","app")+"_"+DB_NAME;
        }

        /// <summary>
        /// Monitor locks are re-entrant, so the nested overloads taking locker again on the same
        /// thread do not block.
        /// </summary>
        public virtual void Insert(Tentity value) {
            lock (locker) {
                this.Insert(new List<Tentity>(){value});
            }
        }
        public virtual void Insert(params Tentity[] content) {
  

        }
        public virtual void Insert( List<Tentity> list) {
            lock (locker) {
                this.Insert(list.ToArray());
            }
        }

        public int Count(string where,string field="*") {
            lock (locker) {
                var conn = GetConn();
                // The where text goes in verbatim and must be a valid SQLite condition; Count("id
                // > 5") runs "select COUNT(*)  from <table> where id > 5".
                string sql = "select COUNT(" + field + ")  from " + TableName() + " where " + where;
                var sqLiteCommand = new SQLiteCommand(sql, conn);
                using (var sqLiteDataReader = sqLiteCommand.ExecuteReader()) {
                    while (sqLiteDataReader.Read()) {
                        // COUNT yields one row, so its single value is returned here; the return 0
                        // below applies only when no row comes back.
                        return sqLiteDataReader.GetInt32(0);
                    }
                }
            }
            return 0;
        }

        public int Delete(string where) {
            lock (locker) {
                var conn = GetConn();
                string sql = "delete from " + TableName() + " where " + where;
                var sqLiteCommand = new SQLiteCommand(sql, conn);
                // Returns the number of rows the delete removed, 0 when none match.
                return sqLiteCommand.ExecuteNonQuery();
            }
        }

        public void DeleteAll() {
            lock (locker) {
                var conn = GetConn();
                string sql = "delete from " + TableName();
                var sqLiteCommand = new SQLiteCommand(sql, conn);
                sqLiteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reports whether sqlite_master lists a table with this helper's name, with the name bound
        /// as a parameter rather than spliced into the SQL.
        /// </summary>
        protected bool Exists() {
            lock (locker) {
                var conn = GetConn();
                string sql = "select * from sqlite_master WHERE type='table' AND name=@name;";
                var sqLiteCommand = new SQLiteCommand(sql, conn);
                sqLiteCommand.Parameters.AddWithValue("@name", TableName());
                var sqLiteDataReader = sqLiteCommand.ExecuteReader();
                return sqLiteDataReader.HasRows;
            }
        }
    }
}
