using System.Collections.Generic;
using Ride.module.member.model;
using Ride.module.order.model;

namespace Ride.module.order.@event
{
    /// <summary>
    /// Tells every registered OrderEventWatcher of changes to the order, in the order they registered.
    /// Notices run at once on the caller's thread; a watcher that throws stops the notice and the
    /// caller sees the exception (VipBsProxy relies on this to stop a sale in OnPreFinish).
    /// </summary>
    public class OrderEventBus
    {
        private static OrderEventBus sInstance;
        private List<OrderEventWatcher> mWatchers = new List<OrderEventWatcher>();

        private OrderEventBus()
        {
        }

        public static OrderEventBus Get()
        {
            return sInstance ?? (sInstance = new OrderEventBus());
        }

        /// <summary>
        /// Starts a new session with no watchers.
        /// </summary>
        public void Init()
        {
            lock (this) mWatchers = new List<OrderEventWatcher>();
        }

        /// <summary>
        /// A watcher already registered is not added twice.
        /// </summary>
        public void Register(OrderEventWatcher watcher)
        {
            lock (this)
            {
                if (!mWatchers.Contains(watcher)) mWatchers.Add(watcher);
            }
        }

        /// <summary>
        /// Removes every watcher, telling each one through OnUnregister.
        /// </summary>
        public void Clear()
        {
            foreach (var watcher in Watchers())
            {
                lock (this) mWatchers.Remove(watcher);
                watcher.OnUnregister(watcher);
            }
        }

        /// <summary>
        /// A copy, so a watcher may register or notify again from inside its callback.
        /// </summary>
        private OrderEventWatcher[] Watchers()
        {
            lock (this) return mWatchers.ToArray();
        }

        public void NotifyForMemberLogin(Member member)
        {
            foreach (var watcher in Watchers()) watcher.OnMemberLogin(member);
        }

        public void NotifyForMemberLogout(Member member)
        {
            foreach (var watcher in Watchers()) watcher.OnMemberLogout(member);
        }

        public void NotifyForAddedPro(OrderPro pro)
        {
            foreach (var watcher in Watchers()) watcher.OnAddedPro(pro);
        }

        public void NotifyForDelPro(OrderPro pro)
        {
            foreach (var watcher in Watchers()) watcher.OnDelPro(pro);
        }

        public void NotifyForEditPro(OrderPro pro)
        {
            foreach (var watcher in Watchers()) watcher.OnEditPro(pro);
        }

        public void NotifyForAddPayMethod(PayMethod payMethod)
        {
            foreach (var watcher in Watchers()) watcher.OnAddPayMethod(payMethod);
        }

        public void NotifyForOrderDataChanged()
        {
            foreach (var watcher in Watchers()) watcher.OnOrderDataChanged();
        }

        public void NotifyForOrderPreFinish(Order order)
        {
            foreach (var watcher in Watchers()) watcher.OnPreFinish(order);
        }

        public void NotifyForOrderFinish(Order order)
        {
            foreach (var watcher in Watchers()) watcher.OnFinish(order);
        }

        public void notifyForClear(Order order)
        {
            foreach (var watcher in Watchers()) watcher.OnClear(order);
        }

        public void NotifyForManualClear(Order order)
        {
            foreach (var watcher in Watchers()) watcher.OnManualClear(order);
        }
    }
}
