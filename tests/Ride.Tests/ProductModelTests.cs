using System.Collections.Generic;
using Ride.module.product;
using Ride.module.product.model;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Products as the pool hands them out and the category grid sorts them.
    /// </summary>
    public class ProductModelTests
    {
        [Fact]
        public void PoolHandsOutCopiesSoCartAndStockEditsLeaveThePooledProductAlone()
        {
            var cola = SaleShop.Cola();
            cola.vip_price = new List<VipPrice> { new VipPrice { index = 1, price = "3.00" } };
            SaleShop.Open(cola);

            // Stock screens edit what they got; the cart line's member prices come from it.
            var got = ProPool.Get().GetProduct("6901234567892");
            got.price = "9";
            got.ChangeNum = "5";
            got.vip_price[0].price = "1";
            var again = ProPool.Get().GetProduct("6901234567892");
            Assert.Equal("3.50", again.price);
            Assert.Equal("1", again.ChangeNum);
            Assert.Equal("3.00", again.vip_price[0].price);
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
