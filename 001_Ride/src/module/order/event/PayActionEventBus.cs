using System.Collections.Generic;
using Ride.module.member.model;
using Ride.module.order.model;

namespace Ride.module.order.@event
{
    /// <summary>
    /// One per pay window: carries the actions of its bars to every PayActionWatcher registered on
    /// it, the window included. Notices run at once on the caller's thread, in the order the watchers
    /// registered.
    /// </summary>
    public class PayActionEventBus
    {
        private readonly List<PayActionWatcher> mWatchers = new List<PayActionWatcher>();

        /// <summary>
        /// A watcher already registered is not added twice.
        /// </summary>
        public void Register(PayActionWatcher watcher)
        {
            if (!mWatchers.Contains(watcher)) mWatchers.Add(watcher);
        }

        public void Clear()
        {
            mWatchers.Clear();
        }

        /// <summary>
        /// A copy, so a watcher may notify again from inside its callback.
        /// </summary>
        private PayActionWatcher[] Watchers()
        {
            return mWatchers.ToArray();
        }

        public void NotifyForPayOnce(PayMethod payMethod)
        {
            foreach (var watcher in Watchers()) watcher.OnPayOnce(payMethod);
        }

        public void NotifyForPayItemSelected(PayItemModel payItem)
        {
            foreach (var watcher in Watchers()) watcher.OnPayItemSelected(payItem);
        }

        public void NotifyForMemberLogin(Member member)
        {
            foreach (var watcher in Watchers()) watcher.OnMemberLogin(member);
        }

        public void NotifyForMemberLogout(Member member)
        {
            foreach (var watcher in Watchers()) watcher.OnMemberLogout(member);
        }

        public void NotifyForOnClickPay()
        {
            foreach (var watcher in Watchers()) watcher.OnClickPay();
        }

        public void NotifyForOrderDataChanged()
        {
            foreach (var watcher in Watchers()) watcher.OnOrderDataChanged();
        }

        public void NotifyForInputPriceChanged(string payMethod, string value)
        {
            foreach (var watcher in Watchers()) watcher.OnInputPriceChanged(payMethod, value);
        }
    }
}
