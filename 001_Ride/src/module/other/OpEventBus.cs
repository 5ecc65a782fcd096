using System.Collections.Generic;

namespace Ride.module.other
{
    /// <summary>
    /// Tells every registered OpEventWatcher of a cashier's operations, at once on the caller's thread.
    /// </summary>
    public class OpEventBus
    {
        private static OpEventBus sInstance;
        private readonly List<OpEventWatcher> mWatchers = new List<OpEventWatcher>();

        private OpEventBus()
        {
        }

        public static OpEventBus Get()
        {
            return sInstance ?? (sInstance = new OpEventBus());
        }

        /// <summary>
        /// A watcher already registered is not added twice.
        /// </summary>
        public void Register(OpEventWatcher watcher)
        {
            lock (this)
            {
                if (!mWatchers.Contains(watcher)) mWatchers.Add(watcher);
            }
        }

        public void Clear()
        {
            lock (this) mWatchers.Clear();
        }

        public void NotifySearchMember(string keyword)
        {
            OpEventWatcher[] watchers;
            lock (this) watchers = mWatchers.ToArray();
            foreach (var watcher in watchers) watcher.OnSearchMember(keyword);
        }
    }
}
