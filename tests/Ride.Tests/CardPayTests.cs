/*
 * Tests drive the shopping-card and member-balance pay tasks against a LocalServer. The server's
 * lambda picks an answer from the request path and records each request as a (path, form) pair in
 * server.Requests. The first test queries a card, then settles an order whose unpaid card lines
 * must go out as one card_info entry per card and leave pay_list. The second test sums two plain
 * card lines of one card, the third charges the member balance, and the last two cover refusals
 * and failed charges. SaleShop.LogIn runs before each FinalPayTask, and the staff_id expected in
 * the charge is "9".
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.runnable.task;
using Ride.module.runnable.task.pay;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Shopping cards and member balance, as MemberAndShoppingCardPay calls them: the card is
    /// queried (QueryShoppingCardTask) and put on the order as unpaid "购物卡"/"购物卡赠送金" lines that
    /// FinalPayTask charges when the order is settled; the balance is charged at once (MemberPayTask).
    /// </summary>
    public class CardPayTests
    {
        /// <summary>
        /// Card JSON that the fake server returns for getCardById; its price of 50.00 is what the
        /// first test reads back through getPrice.
        /// </summary>
        private const string Card = "{\"no\":\"SC001\",\"price\":\"50.00\",\"handsel_price\":\"10.00\",\"sale_status\":\"正常\"}";

        /// <summary>
        /// Order B1001 with an unpaid 23 on the 购物卡 line and an unpaid 5 on the 购物卡赠送金 line, both
        /// for SC001, so settling it should make exactly one charge of price 23 and handsel_price
        /// 5.
        /// </summary>
        private static Order OrderWithCardLines()
        {
            var order = new Order();
            order.setNo("B1001");
            // paid = false is what marks the line as still to be charged by FinalPayTask.
            order.pay_list.Add(new PayMethod("购物卡", 23f, 0) { card_no = "SC001", paid = false });
            order.pay_list.Add(new PayMethod("购物卡赠送金", 5f, 0) { card_no = "SC001", paid = false });
            return order;
        }

        /// <summary>
        /// On success FinalPayTask hands the merged paid lines to the window through the WPF
        /// dispatcher (BaseTask.RunOnUIThread), which Mono lacks; what it posts and the lines it
        /// takes off the order come before that.
        /// </summary>
        [Fact]
        public void CardIsQueriedAndItsLinesAreChargedTogetherWhenTheOrderIsSettled()
        {
            SaleShop.LogIn();
            // Only getCardById and shoppingCardPay get success answers; any other path returns
            // errcode 1, so a stray request would show up as a failure.
            using (var server = new LocalServer((path, form) =>
                       path.EndsWith("/shoppingCard/getCardById") ? "{\"errcode\":\"0\",\"result\":" + Card + "}"
                       : path.EndsWith("/shoppingCard/shoppingCardPay")
                           ? "{\"errcode\":\"0\",\"result\":{\"no\":\"P1\",\"info\":[{\"no\":\"SC001\",\"price\":\"27.00\",\"handsel_price\":\"5.00\"}]}}"
                           : "{\"errcode\":\"1\",\"errmsg\":\"unexpected\"}"))
            {
                var card = new QueryShoppingCardTask("SC001").Exec();
                Assert.True(card.IsSucceed, card.ErrMsg);
                Assert.Equal(50f, card.Data.getPrice());
                // Requests[0] is the card query, and the card number travels in its "id" form
                // field.
                Assert.Equal("SC001", server.Requests[0].Value["id"]);

                var order = OrderWithCardLines();
                // The task's result is not asserted; the checks are on the request it sent and on
                // the order's pay_list.
                new FinalPayTask(order).Exec();

                // Requests[1] is the charge, and its key is the full path including the /api
                // prefix.
                var pay = server.Requests[1];
                Assert.Equal("/api/shoppingCard/shoppingCardPay", pay.Key);
                Assert.Equal("B1001", pay.Value["no"]);
                Assert.Equal("9", pay.Value["staff_id"]);
                // card_info is a JSON array in text form; Assert.Single proves both SC001 lines
                // became one entry, with 23 from 购物卡 as price and 5 from 购物卡赠送金 as handsel_price.
                var info = (JObject)Assert.Single(JArray.Parse(pay.Value["card_info"]));
                Assert.Equal("SC001", (string)info["card_no"]);
                Assert.Equal(23f, (float)info["price"]);
                Assert.Equal(5f, (float)info["handsel_price"]);
                // The charged lines are taken off the order, and since the order held only those
                // two, pay_list ends empty.
                Assert.Empty(order.pay_list);
            }
        }

        [Fact]
        public void TwoCardLinesOfOneCardAreChargedAsTheirSum()
        {
            SaleShop.LogIn();
            // Every path gets the charge-success answer, so the Assert.Single below is what proves
            // that only one request is sent.
            using (var server = new LocalServer((path, form) =>
                       "{\"errcode\":\"0\",\"result\":{\"no\":\"P1\",\"info\":[{\"no\":\"SC001\",\"price\":\"27.00\",\"handsel_price\":\"5.00\"}]}}"))
            {
                var order = new Order();
                order.setNo("B1001");
                // Two 购物卡 lines of 10 and 13 for the same card are expected to be posted as 10 +
                // 13 = 23, with the 5 from the present line as handsel_price.
                order.pay_list.Add(new PayMethod("购物卡", 10f, 0) { card_no = "SC001", paid = false });
                order.pay_list.Add(new PayMethod("购物卡", 13f, 0) { card_no = "SC001", paid = false });
                order.pay_list.Add(new PayMethod("购物卡赠送金", 5f, 0) { card_no = "SC001", paid = false });

                new FinalPayTask(order).Exec();

                var info = (JObject)Assert.Single(JArray.Parse(Assert.Single(server.Requests).Value["card_info"]));
                Assert.Equal(23f, (float)info["price"]);
                Assert.Equal(5f, (float)info["handsel_price"]);
            }
        }

        [Fact]
        public void MemberBalanceIsChargedWithThePresentPartAndGivesThePayNo()
        {
            // Only offlinePay succeeds, and its pay_no sits at the top level of the answer, not
            // under result.
            using (var server = new LocalServer((path, form) => path.EndsWith("/FastApi/offlinePay")
                       ? "{\"errcode\":\"0\",\"pay_no\":\"VP7\"}" : "{\"errcode\":\"1\",\"errmsg\":\"unexpected\"}"))
            {
                // The arguments are member card V100, order B1001, price 30 and present part 10,
                // as the form assertions below show.
                var result = new MemberPayTask("V100", "B1001", 30f, 10f).Exec();

                Assert.True(result.IsSucceed, result.ErrMsg);
                Assert.Equal("VP7", result.Data.pay_no);
                var form = Assert.Single(server.Requests).Value;
                Assert.Equal("V100", form["card_no"]);
                Assert.Equal("B1001", form["order_no"]);
                // The form carries text, so the amounts are parsed before being compared as
                // floats.
                Assert.Equal(30f, float.Parse(form["price"]));
                Assert.Equal(10f, float.Parse(form["present_price"]));
            }
        }

        [Fact]
        public void CardQueryTellsAMissingCardFromAFailedRequest()
        {
            // The lambda captures answer, so each reassignment below changes what the server
            // returns for the next request in this test.
            var answer = "";
            using (var server = new LocalServer((path, form) => answer))
            {
                // An empty card id is refused before anything is sent, so Requests stays empty.
                Assert.Equal("购物卡ID不能为空", new QueryShoppingCardTask("").Exec().ErrMsg);
                Assert.Empty(server.Requests);

                answer = "{\"errcode\":\"0\"}";
                // A success code with no result is reported as ERROR_NOT_FOUND rather than as a
                // server failure.
                Assert.Equal(QueryShoppingCardTask.ERROR_NOT_FOUND, new QueryShoppingCardTask("SC404").Exec().ErrCode);

                answer = "{\"errcode\":\"1\",\"errmsg\":\"卡已冻结\"}";
                var failed = new QueryShoppingCardTask("SC002").Exec();
                // A server error code and message pass through unchanged.
                Assert.Equal("1", failed.ErrCode);
                Assert.Equal("卡已冻结", failed.ErrMsg);
            }
        }

        [Fact]
        public void FailedCardChargeTakesTheUnpaidCardLinesOffAndACardLineNeedsANumber()
        {
            SaleShop.LogIn();
            // Every charge fails with 余额不足.
            using (var server = new LocalServer((path, form) => "{\"errcode\":\"1\",\"errmsg\":\"余额不足\"}"))
            {
                var order = OrderWithCardLines();
                var cash = new PayMethod("现金支付", 10f, 10f) { paid = true };
                // A paid cash line and a paid line of another card; both must survive the failed
                // charge.
                var paidCard = new PayMethod("购物卡", 4f, 0) { card_no = "SC009", paid = true };
                order.pay_list.Add(cash);
                order.pay_list.Add(paidCard);

                var result = new FinalPayTask(order).Exec();
                Assert.Equal("余额不足", result.ErrMsg);
                // List equality compares elements in order: the unpaid SC001 lines of 23 and 5 are
                // gone, and the two paid lines stay in the order they were added.
                Assert.Equal(new List<PayMethod> { cash, paidCard }, order.pay_list);

                var noCardNo = new Order();
                noCardNo.setNo("B1002");
                // A 购物卡 line built without a card_no.
                noCardNo.pay_list.Add(new PayMethod("购物卡", 3f, 0));
                Assert.Equal("错误的购物卡号", new FinalPayTask(noCardNo).Exec().ErrMsg);
                // There is only one request, from the first order's charge, so the second order is
                // refused with 错误的购物卡号 before anything is posted.
                Assert.Single(server.Requests);
            }
        }
    }
}
