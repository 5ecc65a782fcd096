/*
 * Each test starts from Open, which logs in, resets the HangupOrderManager singleton and returns
 * the DAO, so held orders written through the DAO are what the manager loads on its next Get.
 * Changes made through the manager reach the table later, so checks on stored rows poll with
 * SaleShop.Eventually. Stored reads a cashier's first row and decodes its content_json back into
 * the map keyed by hang-up time. The last two tests cover adding goods to the cart and the hang-up
 * and serial counters.
 */
using System.Collections.Generic;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.order.model.hanguporder;
using Ride.module.promotion.promotionactivity;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Hang up an order and take it back: HangupOrderManager keeps the cashier's held orders keyed by
    /// hang-up time and mirrors them to hangup_order through HangupOrderDao. Under Mono a held order
    /// with goods cannot be stored: JsonUtils writes every OrderPro getter, and UIRealPrice prices through
    /// OrderPro.GetPostSetPrice, which reads the cashier window's rounding flags
    /// (PresentationFramework). So the tests store goods-less held orders as Save2db does.
    /// </summary>
    public class HangupOrderTests
    {
        private static HangupOrderDao Open()
        {
            SaleShop.LogIn();
            // SetEmpty comes before any Get so the manager reloads from the table for the cashier
            // just logged in.
            HangupOrderManager.SetEmpty();
            return DaoManager.Get().HangupOrderDao();
        }

        /// <summary>
        /// The member is set so the test can check that it comes back with the held order.
        /// </summary>
        private static HangupOrder Held(string time, string orderNo) => new HangupOrder
        {
            hang_up_id = time, hangup_no = "第3笔挂单", order_no = orderNo, name = "可乐", price = 7f,
            member = new Member { vip_no = "V100", name = "张三", vip_price_index = "1" }
        };

        private static Map<string, HangupOrder> Stored(HangupOrderDao dao, string staffNo)
        {
            var rows = dao.QueryByStaffNo(staffNo);
            // Returns null when there is no row, so the check "?.Count == 0" is false for a
            // missing row and true only for a row holding an empty map.
            return rows.Count == 0 ? null : JsonUtils.FromJson<Map<string, HangupOrder>>(rows[0].content_json);
        }

        [Fact]
        public void HeldOrderIsTakenBackWithItsMemberAndLeavesTheStore()
        {
            var dao = Open();
            dao.UpdateByStaffNo("1001", new Map<string, HangupOrder> { { "1700000000001", Held("1700000000001", "B1001") } });

            var manager = HangupOrderManager.Get();
            Assert.Equal(1, manager.getSize());
            // fetch hands the order back and takes it out of the manager, so the size drops from 1
            // to 0.
            var back = manager.fetch("1700000000001");

            Assert.Equal("B1001", back.order_no);
            Assert.Equal("V100", back.member.vip_no);
            Assert.Equal("第3笔挂单", back.hangup_no);
            Assert.Equal(0, manager.getSize());
            // Count 0 means the row is still there, holding an empty map.
            Assert.True(SaleShop.Eventually(() => Stored(dao, "1001")?.Count == 0));
        }

        [Fact]
        public void OnlyTheCashiersOwnOrdersLoadAndTwoRowsOfOneCashierBecomeOne()
        {
            var dao = Open();
            dao.Insert(new HangupOrderTableModel("1001", JsonUtils.ToJson(new Map<string, HangupOrder> { { "1", Held("1", "A") } })));
            dao.Insert(new HangupOrderTableModel("1001", JsonUtils.ToJson(new Map<string, HangupOrder> { { "2", Held("2", "B") } })));
            dao.Insert(new HangupOrderTableModel("1002", JsonUtils.ToJson(new Map<string, HangupOrder> { { "3", Held("3", "C") } })));

            // Of cashier 1001's two rows only the first, key "1", is loaded; order B in the second
            // row is not, and cashier 1002's order C is ignored.
            Assert.Equal(new[] { "1" }, HangupOrderManager.Get().getMap().Keys);
            // The table is then reduced to a single row for 1001, which holds only key "1".
            Assert.True(SaleShop.Eventually(() => dao.QueryByStaffNo("1001").Count == 1));
            Assert.Equal(new[] { "1" }, Stored(dao, "1001").Keys);

            // With the staff number set to 1002, a reload gives that cashier's order C.
            ShopConfigUtils.Get().saveStaffInfo(new Staff { id = "9", no = "1002" });
            HangupOrderManager.SetEmpty();
            Assert.Equal("C", HangupOrderManager.Get().getMap()["3"].order_no);
        }

        [Fact]
        public void GoodsAddedAsAListOntoTwoEqualCartLinesAreCountedOnce()
        {
            Open();
            OrderManager.SetEmpty();
            // An empty cart and no promotion activities, so only the adding itself changes the
            // lines.
            PromotionManager.Get().Replace(new List<PromotionActivity>());
            var cart = OrderManager.Get();
            cart.addPro(new OrderPro(SaleShop.Cola()), true);
            cart.addPro(new OrderPro(SaleShop.Cola()), true);
            // Overlay is turned on only after the two colas are in the cart.
            GlobalSetting.Get().ShoppingCartSetting.Overlay = true;

            // The list form adds one more cola, and the total Num must be 1 + 1 + 1 = 3, so it is
            // counted once even though two matching lines exist.
            cart.addPro(new List<OrderPro> { new OrderPro(SaleShop.Cola()) });

            Assert.Equal(3f, cart.GetPros().Sum(line => line.Num));
        }

        [Fact]
        public void RemoveAndClearAreSavedAndAnUnknownKeyGivesAnEmptyOrder()
        {
            var dao = Open();
            dao.UpdateByStaffNo("1001", new Map<string, HangupOrder> { { "1", Held("1", "A") }, { "2", Held("2", "B") } });
            var manager = HangupOrderManager.Get();

            // An unknown key gives an empty HangupOrder, not null, so callers can read its fields
            // without a null check.
            var none = manager.fetch("9");
            Assert.NotNull(none);
            Assert.Null(none.order_no);
            manager.remove("1");
            // remove is saved too: the row ends up holding only key "2".
            Assert.True(SaleShop.Eventually(() => Stored(dao, "1001")?.Count == 1));
            Assert.Equal(new[] { "2" }, Stored(dao, "1001").Keys);

            manager.clear();
            Assert.Equal(0, manager.getSize());
            Assert.True(SaleShop.Eventually(() => Stored(dao, "1001")?.Count == 0));
            // Writing null still leaves exactly one row for cashier 1001.
            dao.UpdateByStaffNo("1001", null);
            Assert.Single(dao.QueryByStaffNo("1001"));
        }

        /// <summary>
        /// Hang-up and receipt serial numbers as the cashier window takes them: the held order is
        /// numbered by createHangUpNo (Order.getHangUpNoStr) and the number stored by saveHangUpNo,
        /// the paid order by createSerialNo and saveSerialNo, under the day's keys in the ini file;
        /// practice mode counts on its own keys.
        /// </summary>
        [Fact]
        public void HangUpAndSerialNumbersCountOnAndPracticeModeCountsItsOwn()
        {
            Open();
            var shop = ShopConfigUtils.Get();
            // Takes the next number and then stores it, as the window does; the checks below
            // expect each number once the previous one has been saved.
            int HangUp()
            {
                var no = shop.createHangUpNo();
                shop.saveHangUpNo(no);
                return no;
            }
            int Serial()
            {
                var no = shop.createSerialNo();
                shop.saveSerialNo(no);
                return no;
            }

            // Normal mode counts hang-ups 1 and 2 and serial 1; practice mode starts its own
            // counters at 1; back in normal mode the counts go on at hang-up 3 and serial 2,
            // untouched by the practice numbers.
            Assert.Equal(1, HangUp());
            Assert.Equal(2, HangUp());
            Assert.Equal(1, Serial());
            GlobalSetting.Get().CommonSetting.PracticeMode = true;
            Assert.Equal(1, HangUp());
            Assert.Equal(2, HangUp());
            Assert.Equal(1, Serial());
            Assert.Equal(2, Serial());
            GlobalSetting.Get().CommonSetting.PracticeMode = false;
            Assert.Equal(3, HangUp());
            Assert.Equal(2, Serial());
        }
    }
}
