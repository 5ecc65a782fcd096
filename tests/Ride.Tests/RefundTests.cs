using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.runnable.task;
using Ride.module.runnable.task.refund;
using Ride.module.shop.model;
using Ride.net.result;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// RefundByOrderTask, which the pay windows run to give back the payments of an order that is
    /// not finished: each paid card, balance, points or coupon payment is refunded at its server and
    /// taken off the order. How a finished order's refund is spread over its payments is worked out
    /// in RefundConfirmDialog itself (InitData), above the window line.
    /// </summary>
    public class RefundTests
    {
        private static Order Order(Member member)
        {
            var order = new Order { member = member };
            order.setNo("B1001");
            return order;
        }

        [Fact]
        public void CardAndBalancePaymentsAreRefundedAndTheBalanceGoesBackToTheMember()
        {
            using (var server = new LocalServer((path, form) => "{\"errcode\":\"0\"}"))
            {
                var order = Order(new Member { vip_no = "V100", wallet = "70.00" });
                var card = new PayMethod("购物卡", 23f, 0) { card_no = "SC001", pay_no = "P1", paid = true };
                var wallet = new PayMethod("余额支付", 30f, 0) { card_no = "V100", pay_no = "VP7", paid = true };
                var unpaid = new PayMethod("现金支付", 5f, 5f);
                order.pay_list.AddRange(new[] { card, wallet, unpaid });

                var result = new RefundByOrderTask(order, card, wallet, unpaid).Exec();

                Assert.True(result.IsSucceed, result.ErrMsg);
                Assert.Empty(order.pay_list);
                Assert.Equal("100.00", order.member.wallet);
                Assert.Equal(2, server.Requests.Count);
                Assert.Equal("/api/shoppingCard/refundCard", server.Requests[0].Key);
                Assert.Equal("P1", server.Requests[0].Value["no"]);
                Assert.Equal("/FastApi/walletPayRefund", server.Requests[1].Key);
                Assert.Equal("VP7", server.Requests[1].Value["pay_no"]);
            }
        }

        [Fact]
        public void AFailedRefundStopsAndKeepsThatPaymentOnTheOrder()
        {
            using (var server = new LocalServer((path, form) => "{\"errcode\":\"1\",\"errmsg\":\"卡已注销\"}"))
            {
                var order = Order(new Member { vip_no = "V100", wallet = "70.00" });
                var card = new PayMethod("购物卡", 23f, 0) { card_no = "SC001", pay_no = "P1", paid = true };
                var wallet = new PayMethod("余额支付", 30f, 0) { card_no = "V100", pay_no = "VP7", paid = true };
                order.pay_list.AddRange(new[] { card, wallet });

                Assert.Equal("购物卡退款失败：卡已注销", new RefundByOrderTask(order, card, wallet).Exec().ErrMsg);
                Assert.Equal(new List<PayMethod> { card, wallet }, order.pay_list);
                Assert.Single(server.Requests);
                Assert.Equal("70.00", order.member.wallet);

                Assert.Equal("没有需要退款的支付", new RefundByOrderTask(order).Exec().ErrMsg);
            }
        }

        [Fact]
        public void BalanceGoesBackOnlyToTheCardThatPaidAndPointsComeBackFromTheServer()
        {
            var answer = "{\"errcode\":\"0\"}";
            using (var server = new LocalServer((path, form) => answer))
            {
                var order = Order(new Member { vip_no = "V100", wallet = "70.00", bonus = 20 });
                var otherCard = new PayMethod("余额支付", 30f, 0) { card_no = "V200", pay_no = "VP8", paid = true };
                order.pay_list.Add(otherCard);
                Assert.True(new RefundByOrderTask(order, otherCard).Exec().IsSucceed);
                Assert.Equal("70.00", order.member.wallet);

                answer = "{\"code\":\"0\",\"data\":{\"vip_no\":\"V100\",\"bonus\":120}}";
                var points = new PayMethod("积分支付", 2f, 0) { card_no = "V100", pay_no = "BP1", paid = true };
                order.pay_list.Add(points);
                Assert.True(new RefundByOrderTask(order, points).Exec().IsSucceed);
                Assert.Equal(120f, order.member.bonus);
                Assert.EndsWith("/Vip/Vip/bonusRefund", server.Requests[1].Key);
                Assert.Equal("BP1", server.Requests[1].Value["no"]);

                answer = "{\"code\":\"40001\",\"msg\":\"积分单不存在\"}";
                var again = new PayMethod("积分支付", 2f, 0) { card_no = "V100", pay_no = "BP2", paid = true };
                order.pay_list.Add(again);
                Assert.Equal("积分退款失败：积分单不存在", new RefundByOrderTask(order, again).Exec().ErrMsg);
                Assert.Contains(again, order.pay_list);
            }
        }

        [Fact]
        public void ACouponIsCancelledWithTheShopOrderAndVerifyId()
        {
            SaleShop.LogIn();
            Ride.module.shop.ShopConfigUtils.Get().saveShop(new Shop { id = "77" });
            using (var server = new LocalServer((path, form) => "{\"errcode\":\"0\"}"))
            {
                var order = Order(null);
                var coupon = new PayMethod("美团优惠券", 20f, 0)
                    { is_coupon = true, coupon_id = "C1", order_no = "MT9", id = "V55", paid = true };
                order.pay_list.Add(coupon);

                Assert.True(new RefundByOrderTask(order, coupon).Exec().IsSucceed);
                Assert.False(coupon.paid);
                Assert.Empty(order.pay_list);
                var form = Assert.Single(server.Requests).Value;
                Assert.Equal("77", form["shop_id"]);
                Assert.Equal("MT9", form["no"]);
                Assert.Equal("V55", form["verify_id"]);
            }
        }

        /// <summary>
        /// A refund or void marks the sale in the local order store (UpdataByNo, as RefundConfirmDialog
        /// and OrderDetailDialog do); the store then tells it from an unrefunded sale both when looked
        /// up by number (the repeat-refund check) and in the day's list.
        /// </summary>
        [Fact]
        public void ARefundedSaleIsMarkedInTheLocalOrderStoreAndAnOtherSaleIsNot()
        {
            SaleShop.LogIn();
            var dao = DaoManager.Get().OnlineOrderLocalDao();
            dao.Insert(new OnlineOrder { no = "L1", type = "销售单", price = "10.00" }, new OnlineOrder { no = "L2", type = "销售单", price = "5.00" });

            dao.UpdataByNo(new[] { "L1" }, 1, "R1");

            Assert.True(dao.QueryOrderByNo("L1").IsRefundOrder);
            Assert.Equal("R1", dao.QueryOrderByNo("L1").relation_no);
            Assert.False(dao.QueryOrderByNo("L2").IsRefundOrder);
            var today = dao.QueryAll(Ride.util.DateUtils.FormatDate(System.DateTime.Now, "yyyy-MM-dd"));
            Assert.True(today.Single(o => o.no == "L1").IsRefundOrder);
            Assert.False(today.Single(o => o.no == "L2").IsRefundOrder);
        }

        /// <summary>
        /// The refund window's search keeps the sales (a 点餐单 counts as one) among the orders the
        /// server's history list sends; an order sent without a type is no sale, and the search goes on.
        /// </summary>
        [Fact]
        public void TheHistorySearchTellsSalesByTypeAndPassesAnOrderWithoutOne()
        {
            var data = JsonUtils.FromJson<OrderListResult>("{\"errcode\":\"0\",\"list\":[{\"no\":\"B1\",\"type\":\"点餐单\"},{\"no\":\"B2\"}]}");

            Assert.Equal(new[] { "销售单", null }, data.list.Select(o => o.OrderType));
        }

        /// <summary>
        /// A sale kept offline by an older version sits in a table without the order_type and
        /// isManuallyAffirm columns; the store adds them empty, and the sale is still read back and
        /// uploaded as SyncOfflineOrderUtils does.
        /// </summary>
        [Fact]
        public void AnOfflineSaleKeptBeforeTheOrderTypeColumnsIsStillUploaded()
        {
            SaleShop.LogIn();
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database", SaleShop.ShopId + "_brabera_local.db");
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                new SQLiteCommand("CREATE TABLE IF NOT EXISTS offline_order(id integer primary key autoincrement, no text, content text)", conn).ExecuteNonQuery();
                new SQLiteCommand("INSERT INTO offline_order (no, content) VALUES ('B1001', '" + Base64Utils.encode("[{\"no\":\"B1001\"}]") + "')", conn).ExecuteNonQuery();
            }
            using (var server = new LocalServer((path, form) => "{\"errcode\":\"0\"}"))
            {
                var dao = DaoManager.Get().OfflineOrderDao();

                var result = new SyncOfflineOrderTask(dao.QueryAll()).Exec();

                Assert.Equal(new[] { 1, 0 }, result.Data);
                var sent = Assert.Single(server.Requests);
                Assert.Equal("/FastApi/synchroOrder", sent.Key);
                Assert.Equal("[{\"no\":\"B1001\"}]", sent.Value["order_list"]);
                Assert.False(sent.Value.ContainsKey("sync_type"));
                Assert.Empty(dao.QueryAll());
            }
        }
    }
}
