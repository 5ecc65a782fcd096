using System.Collections.Generic;
using System.Linq;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The slips of online orders: the order detail window's print button hands a mall order to
    /// PrintMallDataTaskOnline, whose rows come from SuspenseOrderPrintData.Format (the writing itself
    /// needs Windows).
    /// </summary>
    public class OnlineOrderPrintTests
    {
        [Fact]
        public void MallOrderSlipShowsTheBookedTimeAndTheOrderTime()
        {
            SaleShop.Open();
            var order = new OnlineOrder
            {
                no = "M20260101", code = "88", type = "自提", name = "张三", tel = "13800000000", price = "7.00",
                create_time = "2026-01-01 09:00:00", service_time = "2026-01-01 17:30",
                product_list = new List<OrderGoods> { new OrderGoods { product_name = "可乐", num = "2", unit_name = "瓶", price = "3.50" } }
            };

            var rows = SuspenseOrderPrintData.Format(order, new Printer { spe = "58mm" });

            Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1] == "预约时间：2026-01-01 17:30");
            Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1] == "下单时间：2026-01-01 09:00:00");
        }

        /// <summary>
        /// A dine-in order from the waiting orders (WaitDealOrderUtils) prints through
        /// InStoreOrderFormat: the total before its discount, then what was received after it.
        /// </summary>
        [Fact]
        public void DineInSlipShowsTheTotalBeforeTheDiscountAndTheMoneyReceivedAfterIt()
        {
            SaleShop.Open();
            var order = new Dinner
            {
                no = "D1", table_no = "3", original_price = "20.00", price = "18.00",
                prolist = new List<WaitDealOrderPro> { new WaitDealOrderPro { name = "面条", num = "2", unit_name = "碗", product_price = "10.00", price = "20.00" } },
                discount_detail = new List<DiscountDetail> { new DiscountDetail { name = "整单折扣", price = "-2.00" } },
                pay_detail = new List<PayDetail> { new PayDetail { pay_method = "现金", price = "18.00" } }
            };

            var lines = InStoreOrderFormat.Format(order, "58mm").Split('\n').Select(line => line.Replace(" ", "")).ToList();

            Assert.Contains("合计：20.00", lines);
            Assert.Contains("实收：18.00", lines);
        }
    }
}
