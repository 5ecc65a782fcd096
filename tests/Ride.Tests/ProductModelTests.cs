using System.Collections.Generic;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Product and VipPrice as the product pool and the cart line use them.
    /// </summary>
    public class ProductModelTests
    {
        [Fact]
        public void PoolHandsOutCopiesSoCartAndStockEditsLeaveThePooledProductAlone()
        {
            ProPool.SetEmpty();
            var pool = ProPool.Get();
            pool.Put(new Product
            {
                proid = "9", bar_code = "6901234567892", name = "水", type = "普通", price = "10", cate_id = "1",
                vip_price = new List<VipPrice> { new VipPrice { index = 1, price = "8.50" } }
            });

            // Stock screens edit what they got; the cart line's member prices come from it.
            var got = pool.GetProduct("6901234567892");
            got.price = "9";
            got.ChangeNum = "5";
            got.vip_price[0].price = "1";
            var again = pool.GetProduct("6901234567892");
            Assert.Equal("10", again.price);
            Assert.Equal("1", again.ChangeNum);
            Assert.Equal("8.50", again.vip_price[0].price);
            ProPool.SetEmpty();
        }

        [Fact]
        public void DiscountFromAZCodeStaysOnThatScan()
        {
            ProPool.SetEmpty();
            var pool = ProPool.Get();
            pool.Put(new Product { proid = "9", bar_code = "6901234567892", name = "水", type = "普通", price = "10", cate_id = "1" });
            Product scanned = null;
            pool.FindProByCode("z9000" + "6901234567892", result => scanned = result.Data.ProList[0]);
            Assert.Equal(0.9f, scanned.discount);
            Assert.Equal(1.0f, pool.GetProduct("6901234567892").discount);
            ProPool.SetEmpty();
        }

        [Fact]
        public void MemberPriceIsTheLevelOfTheMembersIndexWhenAboveZeroAndBelowRetail()
        {
            // vip_price as the product list from the server carries it; AddPro sets the logged-in
            // member's level on the new cart line.
            var product = JsonUtils.FromJson<Product>(
                "{\"proid\":\"9\",\"bar_code\":\"6901234567892\",\"name\":\"水\",\"type\":\"普通\",\"price\":\"10.00\",\"num\":\"2\"," +
                "\"vip_price\":[{\"index\":1,\"price\":\"8.50\"},{\"index\":2,\"price\":\"0\"},{\"index\":3,\"price\":\"12.00\"}]}");

            float Single(string level)
            {
                var line = new OrderPro(product.Copy());
                line.SetVipPriceIndex(new Member { vip_price_index = level }.getVipPriceIndex(), false);
                return line.GetSingleRealPrice();
            }

            Assert.Equal(8.5f, Single("1"));
            Assert.Equal(10f, Single("2"));  // a zero member price is no member price
            Assert.Equal(10f, Single("3"));  // a member price above retail is not used
            Assert.Equal(10f, Single("4"));  // no such level

            var member = new OrderPro(product.Copy());
            member.SetVipPriceIndex(1, false);
            Assert.Equal(17f, member.getVipPrice());
        }

        [Fact]
        public void CategoryGridSortsByPriceUpForAscendingAndDownForDescending()
        {
            // The cashier window maps its sort setting 售价正序 to mode 1 and 售价倒序 to mode 2.
            List<string> Sorted(int mode) => HeapSortWayV2.Sort(new List<Product>
            {
                new Product { name = "中", price = "5" }, new Product { name = "低", price = "1.5" },
                new Product { name = "高", price = "12" }, new Product { name = "次", price = "3" }
            }, mode).ConvertAll(product => product.name);

            Assert.Equal(new List<string> { "低", "次", "中", "高" }, Sorted(1));
            Assert.Equal(new List<string> { "高", "中", "次", "低" }, Sorted(2));
        }
    }
}
