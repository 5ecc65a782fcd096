/*
 * Checks how a scale code becomes a weighed product: ProPool.IsLooseCode decides whether a code is
 * a scale code, and GetProduct, or FindProByCode through its callback, returns the product with
 * num, price and total_price taken from the printed digits. Each test calls SaleShop.Open, which
 * clears the settings, so a setting changed in one test stays in that test.
 */
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Selling weighed goods by the code the scale prints: 7 characters of product code, then the
    /// amount (13 digits) or amount and weight (18 digits), decoded by ProPool.GetProduct under the
    /// loose-code settings.
    /// </summary>
    public class ScaleCodeTests
    {
        [Fact]
        public void AmountCodeFromTheScaleBecomesAWeighedCartLine()
        {
            SaleShop.Open();
            TaskResult<FindProTaskResult> found = null;
            // The result is read right after the call, so the test relies on the callback running
            // before FindProByCode returns.
            ProPool.Get().FindProByCode("2000001007501", r => found = r);

            var line = new OrderPro(Assert.Single(found.Data.ProList));
            Assert.Equal("苹果", line.Name);
            Assert.True(line.IsLoose);
            Assert.Equal("2000001007501", line.Barcode);
            // After the code 2000001, the digits 00750 are the amount 7.50, and 7.50 at 15.00 a
            // kilogram gives 0.5 kg.
            Assert.Equal(0.5f, line.Num);
            Assert.Equal(15f, line.Price);
            Assert.Equal(7.5f, line.TotalPrice);
        }

        [Fact]
        public void ThirteenDigitWeightCodeReadsGrams()
        {
            SaleShop.Open();
            // With this setting the same five digits are read as grams, so 00750 becomes 0.75 kg.
            GlobalSetting.Get().CommonSetting.IsLooseCode13 = "13位重量码";

            var pro = ProPool.Get().GetProduct("2000001007501");

            Assert.Equal("0.75", pro.num);
            Assert.Equal("15.00", pro.price);
        }

        [Fact]
        public void EighteenDigitCodeReadsAmountThenWeightByDefault()
        {
            SaleShop.Open();

            // 01875 is the amount 18.75 and 01250 is the weight 1.250 kg.
            var pro = ProPool.Get().GetProduct("200000101875012500");

            Assert.Equal("1.25", pro.num);
            Assert.Equal(18.75f, pro.total_price);
            Assert.Equal("15.00", pro.price);
            // 15.00 × 1.25 is exactly 18.75, so the product is not kept out of promotions.
            Assert.False(pro.intercept_promotion);
        }

        [Fact]
        public void EighteenDigitCodeReadsWeightThenAmountWhenSetSo()
        {
            SaleShop.Open();
            GlobalSetting.Get().CommonSetting.IsLooseCode18 = "18位金额码(重量 + 金额)";

            // The two fields are swapped here: the weight 01250 comes first, then the amount
            // 01875.
            var pro = ProPool.Get().GetProduct("200000101250018750");

            Assert.Equal("1.25", pro.num);
            Assert.Equal(18.75f, pro.total_price);
        }

        [Theory]
        [InlineData("斤")]
        [InlineData("500克")]
        public void WeightIsTurnedIntoTheProductsSellingUnit(string unit)
        {
            var apple = SaleShop.Apple();
            apple.unit_name = unit;
            apple.price = "7.50";
            SaleShop.Open(apple);

            var pro = ProPool.Get().GetProduct("200000101875012500");

            // 1.25 kg is 2.5 units of 500 g, so num is 2.5 and the unit price stays 7.50.
            Assert.Equal("2.5", pro.num);
            Assert.Equal("7.50", pro.price);
        }

        [Fact]
        public void PrintedAmountWinsOverPriceTimesWeightWithoutTouchingThePool()
        {
            SaleShop.Open();

            // The printed 20.00 is more than 15.00 × 1.25 = 18.75, so the price becomes 20.00 /
            // 1.25 = 16.00.
            var pro = ProPool.Get().GetProduct("200000102000012500");

            Assert.Equal("1.25", pro.num);
            Assert.Equal(20f, pro.total_price);
            Assert.Equal("16.00", pro.price);
            Assert.True(pro.intercept_promotion);
            // The pool's own entry, looked up by the bare code, keeps its price and its loose
            // flag.
            Assert.Equal("15.00", ProPool.Get().GetProduct("2000001").price);
            Assert.False(ProPool.Get().GetProduct("2000001").is_loose);
        }

        [Fact]
        public void ZeroPricedWeighedGoodsSellOneUnitAtThePrintedAmount()
        {
            var apple = SaleShop.Apple();
            apple.price = "0";
            SaleShop.Open(apple);

            var pro = ProPool.Get().GetProduct("2000001007501");

            // With no price to divide by, one unit is sold at the printed 7.50.
            Assert.Equal("1", pro.num);
            Assert.Equal("7.5", pro.price);
        }

        [Fact]
        public void OnlyScalePrefixesAndValidCheckDigitsMakeAScaleCode()
        {
            SaleShop.Open();
            var pool = ProPool.Get();

            Assert.True(pool.IsLooseCode("2000001007501"));
            // Only the last digit differs from the valid code above.
            Assert.False(pool.IsLooseCode("2000001007502"));
            Assert.False(pool.IsLooseCode("6901234567892"));
            Assert.True(pool.IsLooseCode("100000101875012500"));
            Assert.False(pool.IsLooseCode("200000100750"));
            Assert.Null(pool.GetProduct("2000001007502"));
            // This code is well formed, but no product in the pool has the code 2000003.
            Assert.Null(pool.GetProduct("2000003007509"));
        }
    }
}
