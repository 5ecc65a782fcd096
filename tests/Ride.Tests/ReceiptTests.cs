using System.Linq;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.module.order.model;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The receipt PrintTicketByOrderTask sends to each printer: TicketFormatV2.Format(order,
    /// printer) gives the rows PrintDataConverter turns into printer bytes (the writing itself needs
    /// Windows). The order carries no product lines: an OrderPro's line total reads the cashier
    /// window's rounding flags (TouchScreenMainWindowDialog.orderProMatcha), and that WPF type does
    /// not load under Mono.
    /// </summary>
    public class ReceiptTests
    {
        [Fact]
        public void ReceiptShowsShopOrderNumberMoneyReceivedChangeAndEachPayment()
        {
            SaleShop.Open();
            var order = new Order();
            order.setNo("B1202601011200001234");
            order.change_price = 13f;
            order.pay_list.Add(new PayMethod("现金支付", 7f, 20f));

            var rows = TicketFormatV2.Format(order, new Printer { spe = "58mm" });

            Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1].Trim() == "测试小店");
            Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1] == "订单号：B1202601011200001234");
            Assert.Contains(rows, r => r.SequenceEqual(new[] { "TAG_2STR", "实    收：", "20.00" }));
            Assert.Contains(rows, r => r[0] == "TAG_2STR" && r[1].Replace(" ", "") == "找零：" && r[2] == "13.00");
            Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1] == "现金支付:7.00");
        }
    }
}
