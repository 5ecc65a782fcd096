using Ride.module.order.model;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Order's payment lines as the pay window reads them: "支付" lines are money taken, "优惠"
    /// lines are discounts, and both count as paid. Order totals over products and isPayup go
    /// through OrderPro's price rounding, which reads the cashier window's settings (WPF), so they
    /// cannot run here.
    /// </summary>
    public class OrderModelTests
    {
        [Fact]
        public void PayInfoSumsSplitMoneyFromDiscountsAndAddChangeToWhatWasTaken()
        {
            var order = new Order();
            // 20 handed over in cash for 8.70 due: the cash line is booked at 8.70, 11.30 is change.
            order.pay_list.Add(new PayMethod("现金支付", 8.7f, 20));
            order.change_price = 11.3f;
            order.fraction(0.3f, true);
            order.NegotiatedPrice(1f);

            Assert.Equal(10f, order.getPaidPrice());
            Assert.Equal(1.3f, order.getDiscountsPrice());
            Assert.Equal(8.7f, order.getPayTypePrice());
            Assert.Equal(20f, order.GetRealPaidPrice());
            Assert.Equal(new[] { "现金支付" }, order.GetPayTypePayMethod().ConvertAll(method => method.name));
        }

        [Fact]
        public void RoundingAndBargainEachStayOneDiscountLine()
        {
            var order = new Order();
            order.fraction(0.3f);
            order.fraction(0.2f);
            Assert.Equal(0.5f, order.getFractionPrice());
            order.fraction(0.1f, reset: true);
            Assert.Equal(0.1f, order.getFractionPrice());
            order.NegotiatedPrice(2f);
            order.NegotiatedPrice(1.5f);
            Assert.Equal(2, order.pay_list.Count);
            Assert.Equal(1.6f, order.getDiscountsPrice());

            order.fraction(0);
            Assert.False(order.ContainPay("抹零"));
            order.RemoveDiscount();
            Assert.Empty(order.pay_list);
        }

        [Fact]
        public void RecountKeepsOneDiscountAndOneGiftLineInStepWithTheItems()
        {
            var order = new Order();
            var water = new OrderPro { ProId = "1", StyleId = "0", Name = "水", Price = 10, OriginalPrice = 10, Num = 2 };
            water.SetDiscountRate(0.8f);
            var gift = new OrderPro { ProId = "2", StyleId = "0", Name = "糖", Price = 3, OriginalPrice = 3, Num = 1 };
            gift.SetGift(true);
            order.pro_list.Add(water);
            order.pro_list.Add(gift);
            order.pay_list.Add(new PayMethod("现金支付", 5, 5));

            order.recountDiscountPrice();
            water.SetDiscountRate(0.5f);
            order.recountDiscountPrice();
            Assert.Equal(3, order.pay_list.Count);
            Assert.Equal(10f, order.GetPayByName("打折").price);
            Assert.Equal(3f, order.GetPayByName("赠送").price);
            Assert.Equal(13f, order.getDiscountsPrice());
            Assert.Equal(5f, order.getPayTypePrice());

            order.cancelGift();
            order.cancelDiscount();
            Assert.Equal(new[] { "现金支付" }, order.pay_list.ConvertAll(method => method.name));
        }

        [Fact]
        public void OrderCopyKeepsItsOwnPayLinesAndProducts()
        {
            // The finished order's copy feeds the ticket and the sync while the live order goes on.
            var order = new Order();
            order.pro_list.Add(new OrderPro { ProId = "1", StyleId = "0", Name = "水", Price = 10, Num = 1 });
            order.pay_list.Add(new PayMethod("现金支付", 9.7f, 9.7f));
            order.fraction(0.3f);

            var copy = order.copy();
            order.fraction(0.2f);
            order.pay_list[0].paid = true;
            order.pro_list[0].Num = 3;

            Assert.Equal(0.3f, copy.getFractionPrice());
            Assert.False(copy.GetPayByName("现金支付").paid);
            Assert.Equal(1f, copy.pro_list[0].Num);
        }
    }
}
