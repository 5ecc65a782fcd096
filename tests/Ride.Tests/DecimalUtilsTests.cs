/*
 * Checks DecimalUtils on prices: 2.345 rounds to 2.35, 1.239 truncates to 1.23, unparsable text
 * gives 0, and "12.5" is formatted as "12.50".
 */
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    public class DecimalUtilsTests
    {
        [Fact]
        public void PricesRoundHalfAwayFromZeroAndBadTextParsesToZero()
        {
            Assert.Equal(2.35f, DecimalUtils.Trim(2.345m));
            Assert.Equal(1.23f, DecimalUtils.Down(1.239));
            Assert.Equal(0.29f, DecimalUtils.Down(0.29));
            Assert.Equal(0f, DecimalUtils.Parse("abc"));
            Assert.Equal("12.50", DecimalUtils.Format("12.5"));
        }
    }
}
