using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Ride.module.database.dbhelper;

namespace Ride.Tests
{
    /// <summary>
    /// The DAOs' own SQL on a SQLite file under the current directory's "database" folder.
    /// BaseDBHelper.DbPath reads the shop id from the ini file through kernel32 (util/Config.cs,
    /// Windows only), so these subclasses give only the path, as PrinterDao does; DaoManager hands
    /// them out in place of the ones it would build.
    /// </summary>
    internal static class ShopDb
    {
        public static readonly string File = Path.Combine(Directory.GetCurrentDirectory(), "database", "tests_shop_local.db");
        public static string Source => "Data Source=" + File;

        public class HangupOrders : HangupOrderDao { protected override string DbPath() => Source; }
        public class InventoryAdjusts : InventoryAdjustDao { protected override string DbPath() => Source; }
        public class LotCounts : LotCountDao { protected override string DbPath() => Source; }
        public class BatchInStocks : BatchInStockDao { protected override string DbPath() => Source; }
        public class LocalOrders : OnlineOrderLocalDao { protected override string DbPath() => Source; }

        /// <summary>Puts the DAO into DaoManager's field for it, as its lazy getter would.</summary>
        public static T Use<T>(string field, T dao)
        {
            typeof(DaoManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(DaoManager.Get(), dao);
            return dao;
        }

        /// <summary>Waits (bounded) for what the code writes on its background tasks.</summary>
        public static bool Eventually(Func<bool> done, int timeoutMs = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!done())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
