using System.Linq;
using Ride.module.order.model;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Payment as the pay dialog books it on the Order: whole-order discount (PayBsProxy's discount
    /// dialog confirms with order.discount), erase and bargain (order.fraction, NegotiatedPrice), the
    /// cash line with its change, the gift line, and the copy of the finished order.
    /// </summary>
    public class PaymentTests
    {
        private static Order OrderOf(params OrderPro[] lines)
        {
            var order = new Order();
            order.pro_list.AddRange(lines);
            return order;
        }

        [Fact]
        public void WholeOrderDiscountIsOneDiscountLineThatSparesUndiscountableGoods()
        {
            SaleShop.Open();
            var chips = SaleShop.Chips();
            chips.allow_discount = "N";
            var order = OrderOf(new OrderPro(SaleShop.Cola()) { Num = 2 }, new OrderPro(chips));

            order.discount(0.9f, false, "整单打折");
            order.discount(0.8f, false, "整单打折");

            var line = Assert.Single(order.pay_list);
            Assert.Equal("打折", line.name);
            Assert.Equal("优惠", line.type);
            Assert.Equal(1.4f, line.price);
            Assert.Equal(2.8f, order.pro_list[0].GetSingleRealPrice());
            Assert.Equal(6f, order.pro_list[1].GetSingleRealPrice());

            order.cancelDiscount();
            Assert.Empty(order.pay_list);
            Assert.Equal(3.5f, order.pro_list[0].GetSingleRealPrice());
        }

        [Fact]
        public void ErasingAndBargainingEachKeepOneDiscountLine()
        {
            var order = OrderOf(new OrderPro(SaleShop.Cola()));

            order.fraction(0.3f);
            order.fraction(0.2f);
            Assert.Equal(0.5f, Assert.Single(order.pay_list).price);
            order.fraction(0.1f, false, true);
            Assert.Equal(0.1f, Assert.Single(order.pay_list).price);
            order.fraction(0);
            Assert.Empty(order.pay_list);

            // A new bargain replaces the last one.
            order.NegotiatedPrice(2f);
            order.NegotiatedPrice(1.5f);
            Assert.Equal(1.5f, Assert.Single(order.pay_list).price);
        }

        [Fact]
        public void CashLineHoldsTheAmountDueWhileChangeCountsOnlyAsMoneyReceived()
        {
            var order = OrderOf(new OrderPro(SaleShop.Cola()) { Num = 2 });
            order.fraction(0.5f);
            // The pay dialog, given 10.00 in cash for 6.50 due, books 6.50 and keeps 3.50 as change.
            order.change_price = 3.5f;
            order.pay_list.Add(new PayMethod("现金支付", 6.5f, 10f));

            Assert.Equal(7f, order.getPaidPrice());
            Assert.Equal(6.5f, order.getPayTypePrice());
            Assert.Equal(0.5f, order.getDiscountsPrice());
            Assert.Equal(10f, order.GetRealPaidPrice());
            Assert.Equal(new[] { "抹零", "现金支付" }, order.pay_list.Select(p => p.name));
        }
    
        [Fact]
        public void CancellingTheGiftLineSellsTheGiftedGoodsAgain()
        {
            // As the pay window and RefundByOrderTask do when the cashier takes the 赠送 line off.
            var gift = new OrderPro(SaleShop.Chips());
            gift.SetGift(true);
            var order = OrderOf(new OrderPro(SaleShop.Cola()), gift);
            order.recountDiscountPrice();
            Assert.Equal(6f, Assert.Single(order.pay_list).price);

            order.cancelGift();

            Assert.Empty(order.pay_list);
            Assert.Equal(6f, gift.GetSingleRealPrice());
        }

        [Fact]
        public void FinishedOrdersCopyKeepsItsOwnPayLinesAndProducts()
        {
            // FinishOrderTask's copy feeds the ticket and the sync while the live order goes on.
            var order = OrderOf(new OrderPro(SaleShop.Cola()));
            order.fraction(0.3f);

            var copy = order.copy();
            order.fraction(0.2f);
            order.pro_list[0].Num = 3;

            Assert.Equal(0.3f, copy.getFractionPrice());
            Assert.Equal(1f, copy.pro_list[0].Num);
        }
    }
}
