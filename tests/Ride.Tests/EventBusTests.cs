/*
 * Each watcher logs its callbacks as "tag:event" strings into a shared list, so one list shows
 * both who heard a notice and in what order. On every bus the same watcher is registered twice,
 * and it must still hear each notice only once. OrderEventBus and OpEventBus are singletons taken
 * through Get, so each test resets them first with Init or Clear; PayActionEventBus is created
 * fresh. The member search test sends real QueryMemberTask requests to a LocalServer.
 */
using System.Collections.Generic;
using Ride.module.member.model;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.other;
using Ride.module.runnable.task;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The three buses: every registered watcher hears each notice once, in the order it registered;
    /// Clear (and for the order bus, Init at login) ends delivery. The order bus and the pay window's
    /// bus are driven directly; the member search runs for real.
    /// </summary>
    public class EventBusTests
    {
        /// <summary>
        /// Implements every OrderEventWatcher callback by appending its tag and the event's detail;
        /// OnUnregister logs whether the bus handed back this same watcher.
        /// </summary>
        private class OrderWatcher : OrderEventWatcher
        {
            private readonly string tag;
            private readonly List<string> heard;
            public OrderWatcher(string tag, List<string> heard) { this.tag = tag; this.heard = heard; }
            private void Hear(string what) => heard.Add(tag + ":" + what);
            public void OnMemberLogin(Member member) => Hear("login " + member.vip_no);
            public void OnMemberLogout(Member member) => Hear("logout " + member.vip_no);
            public void OnAddedPro(OrderPro pro) => Hear("added " + pro.Name);
            public void OnDelPro(OrderPro pro) => Hear("del " + pro.Name);
            public void OnEditPro(OrderPro pro) => Hear("edit " + pro.Name);
            public void OnAddPayMethod(PayMethod payMethod) => Hear("pay " + payMethod.name);
            public void OnOrderDataChanged() => Hear("changed");
            public void OnPreFinish(Order order) => Hear("prefinish " + order.remark);
            public void OnFinish(Order order) => Hear("finish " + order.remark);
            public void OnClear(Order order) => Hear("clear " + order.remark);
            public void OnManualClear(Order order) => Hear("manualclear " + order.remark);
            public void OnPayError(PayMethod payMethod, string msg) => Hear("payerror");
            public void OnUnregister(OrderEventWatcher watcher) => Hear("unregister " + (watcher == this));
        }

        [Fact]
        public void OrderBusTellsEachWatcherOnceInOrderUntilClearedOrANewSessionStarts()
        {
            var bus = OrderEventBus.Get();
            bus.Init();
            var heard = new List<string>();
            var a = new OrderWatcher("a", heard);
            var b = new OrderWatcher("b", heard);
            bus.Register(a);
            bus.Register(b);
            // The second Register of a must not add a second delivery: the expected list has each
            // notice once per watcher, a before b.
            bus.Register(a); // VipBsProxy registers its watcher again on every gift it applies

            var member = new Member { vip_no = "V1" };
            var pro = new OrderPro { Name = "水" };
            var order = new Order { remark = "r" };
            bus.NotifyForMemberLogin(member);
            bus.NotifyForMemberLogout(member);
            bus.NotifyForAddedPro(pro);
            bus.NotifyForDelPro(pro);
            bus.NotifyForEditPro(pro);
            bus.NotifyForAddPayMethod(new PayMethod("现金支付", 5, 5));
            bus.NotifyForOrderDataChanged();
            bus.NotifyForOrderPreFinish(order);
            bus.NotifyForOrderFinish(order);
            bus.notifyForClear(order);
            bus.NotifyForManualClear(order);
            // Eleven notices times two watchers gives 22 entries, and each notice reaches a and
            // then b before the next notice is sent.
            Assert.Equal(new[]
            {
                "a:login V1", "b:login V1", "a:logout V1", "b:logout V1", "a:added 水", "b:added 水",
                "a:del 水", "b:del 水", "a:edit 水", "b:edit 水", "a:pay 现金支付", "b:pay 现金支付",
                "a:changed", "b:changed", "a:prefinish r", "b:prefinish r", "a:finish r", "b:finish r",
                "a:clear r", "b:clear r", "a:manualclear r", "b:manualclear r"
            }, heard);

            // Closing the cashier window clears the bus: each watcher is told, then hears nothing more.
            heard.Clear();
            // Clear tells each watcher once through OnUnregister; the notice sent right after
            // reaches nobody, so only the two unregister entries appear.
            bus.Clear();
            bus.NotifyForOrderDataChanged();
            Assert.Equal(new[] { "a:unregister True", "b:unregister True" }, heard);

            // A new login starts a session without the old session's watchers.
            heard.Clear();
            // a is registered before Init, so Init must drop it; the added notice that follows
            // then reaches no one.
            bus.Register(a);
            bus.Init();
            bus.NotifyForAddedPro(pro);
            Assert.Empty(heard);
        }

        /// <summary>
        /// Same pattern for the pay window's callbacks; OnClickHangUp is never notified in this
        /// test.
        /// </summary>
        private class PayWatcher : PayActionWatcher
        {
            private readonly string tag;
            private readonly List<string> heard;
            public PayWatcher(string tag, List<string> heard) { this.tag = tag; this.heard = heard; }
            private void Hear(string what) => heard.Add(tag + ":" + what);
            public void OnPayOnce(PayMethod payMethod) => Hear("payonce " + payMethod.name);
            public void OnPayItemSelected(PayItemModel payItem) => Hear("selected");
            public void OnMemberLogin(Member member) => Hear("login " + member.vip_no);
            public void OnMemberLogout(Member member) => Hear("logout " + member.vip_no);
            public void OnClickHangUp() => Hear("hangup");
            public void OnClickPay() => Hear("pay");
            public void OnOrderDataChanged() => Hear("changed");
            public void OnInputPriceChanged(string payMethod, string value) => Hear("input " + payMethod + " " + value);
        }

        [Fact]
        public void PayWindowBusTellsEachBarOnceInOrderUntilTheWindowClears()
        {
            // PayWindow makes one bus, registers itself, then each bar subscribes; closing clears it.
            var bus = new PayActionEventBus();
            var heard = new List<string>();
            var window = new PayWatcher("w", heard);
            var bar = new PayWatcher("b", heard);
            bus.Register(window);
            bus.Register(bar);
            // bar is registered twice, and the expected list still has one "b:" entry per notice.
            bus.Register(bar);

            var member = new Member { vip_no = "V1" };
            bus.NotifyForPayOnce(new PayMethod("微信支付", 3, 3));
            // A null PayItemModel is delivered as is; the watcher ignores the argument.
            bus.NotifyForPayItemSelected(null);
            bus.NotifyForMemberLogin(member);
            bus.NotifyForMemberLogout(member);
            bus.NotifyForOnClickPay();
            bus.NotifyForOrderDataChanged();
            bus.NotifyForInputPriceChanged("现金支付", "12.5");
            Assert.Equal(new[]
            {
                "w:payonce 微信支付", "b:payonce 微信支付", "w:selected", "b:selected", "w:login V1", "b:login V1",
                "w:logout V1", "b:logout V1", "w:pay", "b:pay", "w:changed", "b:changed",
                "w:input 现金支付 12.5", "b:input 现金支付 12.5"
            }, heard);

            heard.Clear();
            // After Clear, the pay window's bus delivers nothing, and unlike the order bus no
            // unregister callback is expected.
            bus.Clear();
            bus.NotifyForOnClickPay();
            Assert.Empty(heard);
        }

        private class OpWatcher : OpEventWatcher
        {
            /// <summary>
            /// Collects the keywords it hears, in order.
            /// </summary>
            public readonly List<string> Searches = new List<string>();
            public void OnOpenPayDialog() { }
            public void OnOpenSettingDialog() { }
            public void OnSearchMember(string keyword) => Searches.Add(keyword);
        }

        [Fact]
        public void MemberSearchTellsTheOpBusWhatWasTypedOnceUntilCleared()
        {
            var bus = OpEventBus.Get();
            // The singleton may still hold watchers from other tests, so it is cleared first.
            bus.Clear();
            var watcher = new OpWatcher();
            bus.Register(watcher);
            bus.Register(watcher);
            using (var server = new LocalServer((path, form) => "{\"errcode\":\"0\",\"result\":{\"vip_no\":\"V1\"}}"))
            {
                // The keyword with its surrounding spaces is what the watcher must receive,
                // untrimmed.
                var found = new QueryMemberTask(" 138 ").Exec();
                Assert.True(found.IsSucceed, found.ErrMsg);
                Assert.Equal(new[] { " 138 " }, watcher.Searches);

                // The cashier window clears the bus when it closes.
                bus.Clear();
                // After Clear, the search still sends its request (two in all) but the watcher's
                // list does not grow.
                new QueryMemberTask("139").Exec();
                Assert.Equal(new[] { " 138 " }, watcher.Searches);
                Assert.Equal(2, server.Requests.Count);
            }
        }
    }
}
