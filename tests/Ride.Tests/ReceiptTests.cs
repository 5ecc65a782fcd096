using System.Linq;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using System.Collections.Generic;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.util;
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

        [Fact]
        public void ReceiptShowsAMemberWithoutAMemberNumber()
        {
            SaleShop.Open();
            var order = new Order();
            order.setNo("B1202601011200001234");
            order.pay_list.Add(new PayMethod("现金支付", 7f, 7f));
            order.member = new Member { name = "张三", card_no = "C100", wallet = "70.00" };

            var rows = TicketFormatV2.Format(order, new Printer { spe = "58mm" });

            Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1] == "会员姓名：*三 会员号：");
            Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1].StartsWith("会员总余额：70.00 "));
        }

        [Fact]
        public void RefundSlipKeepsItsLinesBottomTextAndCutWhenTheMemberIsNotFound()
        {
            // PrintMemberRefundTask's slip for a refunded top-up: the member is looked up again by
            // the number the refund was made for, only to add the member lines.
            SaleShop.Open();
            GlobalSetting.Get().DeviceSetting.ReceiptBottomInfo = "谢谢惠顾";
            GlobalSetting.Get().DeviceSetting.CutPaper = true;
            using (var server = new LocalServer((path, form) => "{\"errcode\":\"0\"}"))
            {
                var map = new ParamsMap().Put("vip_no", "13800000000").Put("no", "CZ1001").Put("pay_method", "现金")
                    .Put("price", "5.00").Put("original_price", "5.00").Put("create_time", "2026-01-01 12:00:00");

                var rows = TicketFormatV2.Format(map, new Printer { spe = "58mm" });

                Assert.Equal("13800000000", Assert.Single(server.Requests).Value["vip_no"]);
                Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1] == "原充值单号：CZ1001");
                Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1] == "退款金额：5.00");
                Assert.Contains(rows, r => r[0] == "TAG_NORMAL" && r[1].Trim() == "谢谢惠顾");
                Assert.DoesNotContain(rows, r => r[0] == "TAG_NORMAL" && r[1].StartsWith("会员"));
                Assert.Equal(new[] { "TAG_PAPERCUT" }, rows.Last());
            }
        }

        [Fact]
        public void ReprintedOrderShowsMoneyReceivedUnderTheCashierWhenItMatchesTheGoods()
        {
            // PrintOnlineOrderTask's text for a stored order: paid exactly, so 实收 goes below the
            // cashier line, as on the checkout receipt, and not into the totals.
            SaleShop.Open();
            var order = new OnlineOrder
            {
                no = "B1202601011200001234", create_time = "2026-01-01 12:00:00", original_price = "7.00",
                change_price = "0", staff_no = "1001",
                prolist = new List<Product> { new Product { name = "可乐", type = "普通", num = "2", price = "3.50", unit_name = "瓶" } },
                paymethod_list = new List<PayMethod> { new PayMethod("现金支付", 7f, 7f) }
            };

            var text = TicketFormat.FormatOnlineOrder(order, false, "58mm");

            Assert.Contains("收银员：1001\n实收：7.00\n", text);
            Assert.Single(text.Split('\n'), line => line.Replace(" ", "").StartsWith("实收："));
        }
    }
}
