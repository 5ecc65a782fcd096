/*
 * Queries a member through QueryMemberTask against a LocalServer, then checks how the member's
 * price level prices a cart line. Line builds an OrderPro whose product carries its member prices
 * as levels 1, 2, … in the order passed, so a level number picks one entry of vipPrices. The price
 * cases set a level, a scale code, promotion gaps or a discount rate on such lines and read
 * GetSingleRealPrice.
 */
using System.Linq;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.runnable.task;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Query a member (QueryMemberTask, which the member dialogs enqueue) and the member's prices on
    /// the order lines. Order.loginMember sets each line's VIP price level and then recounts the
    /// order; that recount prices through OrderPro.GetPostSetPrice, which reads the cashier window's
    /// rounding flags (PresentationFramework, not under Mono), so the tests stop at the lines.
    /// </summary>
    public class MemberTests
    {
        /// <summary>A cart line of a product whose member prices come as the product list carries them.</summary>
        private static OrderPro Line(float price, params string[] vipPrices) => new OrderPro(new Product
        {
            proid = "101", name = "可乐", type = "普通", price = price.ToString(),
            vip_price = vipPrices.Select((p, i) => new VipPrice { index = i + 1, price = p }).ToList()
        });

        [Fact]
        public void QueriedMemberGetsTheCardNumberAndItsPriceLevelOnTheLine()
        {
            // Only a path ending in the member-detail call gets a member; any other path gets an
            // error, so a stray request would make the query fail.
            using (var server = new LocalServer((path, form) => path.EndsWith("/CashApi/getVipDetail")
                       ? "{\"errcode\":\"0\",\"result\":{\"vip_no\":\"V100\",\"card_no\":\"C9\",\"name\":\"张三\",\"vip_price_index\":\"2\",\"discount_rate\":0.9,\"wallet\":\"100.00\"}}"
                       : "{\"errcode\":\"1\",\"errmsg\":\"unexpected\"}"))
            {
                var result = new QueryMemberTask("13800000000").Exec();

                Assert.True(result.IsSucceed, result.ErrMsg);
                Assert.Equal("V100", result.Data.card_no);
                var request = Assert.Single(server.Requests);
                Assert.Equal("/api/CashApi/getVipDetail", request.Key);
                Assert.Equal("13800000000", request.Value["phone"]);
                // The task sends the one lookup string as both phone and vip_no.
                Assert.Equal("13800000000", request.Value["vip_no"]);

                // The levels here are 1 → 9.00 and 2 → 8.50; the queried member's vip_price_index
                // "2" selects 8.50, which is below the 10.00 list price.
                var line = Line(10f, "9.00", "8.50");
                line.SetVipPriceIndex(result.Data.getVipPriceIndex());
                Assert.True(line.UseVipPrice());
                Assert.Equal(8.5f, line.GetSingleRealPrice());
            }
        }

        [Fact]
        public void QueryFailsWithTheMessagesTheDialogsMatch()
        {
            var answer = "";
            // The handler returns the captured answer variable, so reassigning it changes every
            // later reply.
            using (var server = new LocalServer((path, form) => answer))
            {
                // An empty member number fails before any request is sent.
                Assert.Equal("会员号不能为空", new QueryMemberTask("").Exec().ErrMsg);
                Assert.Empty(server.Requests);

                answer = "{\"errcode\":\"1\",\"errmsg\":\"该会员已禁用\"}";
                Assert.Equal("该会员已禁用", new QueryMemberTask("V1").Exec().ErrMsg);

                // errcode 0 with no result still counts as a failed query, with its own message.
                answer = "{\"errcode\":\"0\"}";
                var notFound = new QueryMemberTask("V2").Exec();
                Assert.False(notFound.IsSucceed);
                Assert.Equal("找不到该会员", notFound.ErrMsg);
            }
        }

        [Fact]
        public void VipPriceAppliesOnlyWhenItIsAPricedLevelBelowThePriceAndNoPromotionBeatsIt()
        {
            // Level 1 is priced "0", so setting it leaves the index at 0, meaning no member level.
            var zero = Line(10f, "0", "8.00");
            zero.SetVipPriceIndex(1);
            Assert.Equal(0, zero.VipPriceIndex);
            // Only one level exists, so level 2 gives no member price.
            var beyond = Line(10f, "8.00");
            beyond.SetVipPriceIndex(2);
            Assert.False(beyond.UseVipPrice());
            var scale = Line(10f, "8.00");
            scale.IsScaleCodePro = true;
            scale.SetVipPriceIndex(1);
            Assert.Equal(10f, scale.GetSingleRealPrice());

            // 12.00 is above the 10.00 list price, so the member price is skipped.
            var dearer = Line(10f, "12.00");
            dearer.SetVipPriceIndex(1);
            Assert.False(dearer.UseVipPrice());
            Assert.Equal(10f, dearer.GetSingleRealPrice());

            // A promotion gap of 3 gives 10 − 3 = 7, which is cheaper than the 8.00 member price
            // and wins; a gap of 1 gives 9, so 8.00 wins.
            var promoted = Line(10f, "8.00");
            promoted.SetVipPriceIndex(1);
            promoted.PromotionDiffPrice = 3f;
            Assert.Equal(7f, promoted.GetSingleRealPrice());
            promoted.PromotionDiffPrice = 1f;
            Assert.Equal(8f, promoted.GetSingleRealPrice());
            // A combo gap of 0.5 prices the line at 10 − 0.5 = 9.5, even though the member price
            // of 8.00 is lower.
            var combo = Line(10f, "8.00");
            combo.SetVipPriceIndex(1);
            combo.PromotionComboDiffPrice = 0.5f;
            Assert.Equal(9.5f, combo.GetSingleRealPrice());

            // The rate applies on top of the member price: 8.00 × 0.9 = 7.20.
            var discounted = Line(10f, "8.00");
            discounted.SetVipPriceIndex(1);
            discounted.SetDiscountRate(0.9f, "会员折扣");
            Assert.Equal(7.2f, discounted.GetSingleRealPrice());
        }
    }
}
