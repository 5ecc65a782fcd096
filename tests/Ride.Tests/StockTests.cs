/*
 * Drives the three staging DAOs directly. Each test inserts scanned goods, reads them back, raises
 * a count with UpData and deletes, then checks that the lists stay in separate tables and that
 * each bar code is staged once. SaleShop.LogIn gives each test a new shop database, so the tables
 * start empty.
 */
using System.Data.SQLite;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.product.model;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The stock fragments stage scanned goods in their own tables keyed by bar code
    /// (InventoryAdjustDao, LotCountDao, BatchInStockDao) until the list is sent; a repeat scan reads
    /// the list back and raises the quantity with UpData, as InventoryAdjustmentFragment and
    /// LotCountFragment do.
    /// </summary>
    public class StockTests
    {
        /// <summary>
        /// Sets only the fields the staging tables keep. curr_stock is the stock before the change.
        /// </summary>
        private static Product Cola(string stock = "10") => new Product
        {
            proid = "101", name = "可乐", bar_code = "6901234567892", unit_name = "瓶", cost_price = "2.00", curr_stock = stock
        };

        [Fact]
        public void AdjustmentListKeepsTheScannedGoodsTheirCountAndDirection()
        {
            SaleShop.LogIn();
            var dao = DaoManager.Get().InventoryAdjustDao();
            var scanned = Cola();
            scanned.IsOutbound = true;
            dao.Insert(scanned);

            var again = dao.Query().First(item => scanned.bar_code.Equals(item.bar_code));
            // A new insert reads back a ChangeNum of 1. Trimming it to 3 decimals, adding 1 and
            // formatting gives 2.000.
            again.ChangeNum = DecimalUtils.Format3(DecimalUtils.Trim(again.ChangeNum, 3) + 1);
            dao.UpData(again);

            var staged = Assert.Single(dao.Query());
            Assert.Equal("可乐", staged.name);
            Assert.Equal("2.000", staged.ChangeNum);
            Assert.True(staged.IsOutbound);
            // The goods are outbound, so the stock shown is 10 − 2 = 8.000.
            Assert.Equal("8.000", staged.UINewCurrStock);
            dao.Delete(staged.bar_code);
            Assert.Empty(dao.Query());
        }

        [Fact]
        public void EachListIsItsOwnTableAndABarCodeIsStagedOnce()
        {
            SaleShop.LogIn();
            var adjust = DaoManager.Get().InventoryAdjustDao();
            var count = DaoManager.Get().LotCountDao();
            var intake = DaoManager.Get().BatchInStockDao();

            adjust.Insert(Cola());
            // The adjustment table refuses a second row with the same bar code.
            Assert.Throws<SQLiteException>(() => adjust.Insert(Cola()));
            var unknown = Cola();
            unknown.bar_code = "0000";
            unknown.ChangeNum = "5";
            // UpData with a bar code that is not staged changes no row.
            adjust.UpData(unknown);
            Assert.Equal("1", Assert.Single(adjust.Query()).ChangeNum);

            intake.Insert(Cola("10"));
            intake.Insert(Cola("15"));
            // The intake table replaces the row instead of refusing it, so the later stock of 15
            // is the one kept.
            Assert.Equal("15", Assert.Single(intake.Query()).curr_stock);

            var counted = Cola();
            counted.create_time = "2024-05-01 10:00:00";
            counted.ChangeNum = "7.5";
            count.Insert(counted);
            // DeleteAll empties only the count table. The other two tables keep their rows, as the
            // last asserts check.
            count.DeleteAll();
            Assert.Empty(count.Query());
            count.Insert(counted);
            // Query takes a raw SQL condition.
            var back = Assert.Single(count.Query($"bar_code = '{counted.bar_code}'"));
            Assert.Equal("2024-05-01 10:00:00", back.create_time);
            Assert.Equal("7.5", back.ChangeNum);
            Assert.Single(adjust.Query());
            Assert.Single(intake.Query());
        }
    }
}
