/*
 * Keeps printer configurations as JSON rows in a printer table inside its own database file, which
 * DbPath sets. Insert appends rows, but QueryAll does not read the table and returns only the
 * built-in printer. As a result, stored rows are written and never returned by this class.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Ride.hardware.printer.model;
using Ride.util;

namespace Ride.module.database.dbhelper
{
    public class PrinterDao : BaseDBHelper<Printer>
    {
        public override string TableName()
        {
            return "printer";
        }



        public override void CreateTableIfNoExists()
        {
            var conn = GetConn();
            var flag = Exists(); 
            string sql = "CREATE TABLE IF NOT EXISTS " + TableName() +
                         "(id integer  primary key autoincrement,content text);";
            var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }



        /// <summary>
        /// Always returns a one-element list from Printer.getInnerPrinter, so rows written by
        /// Insert do not appear here.
        /// </summary>
        public List<Printer> QueryAll()
        {
            return new List<Printer>(){Printer.getInnerPrinter()};
        }

        public override void Insert(params Printer[] printers)
        {
            var conn = GetConn();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            foreach (var printer in printers)
            {
                // This is a plain INSERT with an autoincrement id, so repeated calls with the same
                // printer add new rows.
                cmd.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES(@Content)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Content", JsonUtils.ToJson(printer));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Overrides the base path so this table sits in brabera_global.db under DATA_SOURCE.
        /// </summary>
        protected override string DbPath()
        {
            return DATA_SOURCE + "/brabera_global.db";
        }
    }
}
