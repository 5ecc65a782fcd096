/*
 * Map from string keys to values, with each key's absolute expiry in seconds kept in a parallel
 * map. Put and SetExpireTime store the current time plus the given number of seconds. Get,
 * IsExpired and ContainsKey treat an entry as gone once that time has passed, and remove both
 * parts. Every method that touches the maps holds a lock on the instance, except for the first
 * lookup in ContainsKey.
 */
using System.Collections.Generic;

namespace Ride.util
{
    /// <summary>
    /// 带过期时间的Map
    /// </summary>
    public class ExpiringMap<V>
    {
        private readonly Map<string, long> mExpireTimeMap = new Map<string, long>();
        private readonly Map<string, V> mMap = new Map<string, V>();

        public void Put(string key, V value, long expireTime)
        {
            lock (this)
            {
                mMap.Put(key, value);
                mExpireTimeMap.Put(key, DateUtils.getTimeStampSeconds() + expireTime);
            }
        }

        public V Get(string key)
        {
            lock (this)
            {
                var expireTime = GetExpireTime(key);
                // The comparison is strictly less than. If a key is put at second 100 with 30, its
                // value is still returned at second 130 and removed at 131.
                if (expireTime < DateUtils.getTimeStampSeconds())
                {
                    mMap.Remove(key);
                    mExpireTimeMap.Remove(key);
                    return default(V);
                }
                return mMap.Get(key);
            }
        }

        private long GetExpireTime(string key)
        {
            return mExpireTimeMap?.Get(key) ?? 0;
        }

        public void Remove(string key)
        {
            lock (this)
            {
                mMap.Remove(key);
                mExpireTimeMap.Remove(key);
            }
        }

        public bool ContainsKey(string key)
        {
            // The first lookup runs outside the lock. IsExpired then checks again under the lock
            // and purges an expired entry.
            return mMap.ContainsKey(key) && !IsExpired(key);
        }

        public bool IsExpired(string key)
        {
            lock (this)
            {
                if (!mMap.ContainsKey(key))
                {
                    return true;
                }
                var expireTime = GetExpireTime(key);
                if (expireTime < DateUtils.getTimeStampSeconds())
                {
                    mMap.Remove(key);
                    mExpireTimeMap.Remove(key);
                    return true;
                }
                return false;
            }
        }

        public void SetExpireTime(string key, long expireTime)
        {
            lock (this)
            {
                // An absent key gets a default value, so ContainsKey reports it as present until
                // it expires.
                if (!mMap.ContainsKey(key))
                {
                    mMap.Put(key, default(V));
                }
                mExpireTimeMap.Put(key, DateUtils.getTimeStampSeconds() + expireTime);
            }
        }
    }
}
