/*
 * A map that limits its size by insertion order. Keys are queued as they are put, and once the
 * count is above the limit, limit/2 of the oldest keys are removed; with the default of 100, 50
 * keys are removed.
 */
namespace Ride.util
{
	using System.Collections.Generic;
	
	
	public class CacheMap<K,V>:Map<K,V> {
		private int        mLimit{ get;}
		private Queue<K> mQueueKeys;
		public CacheMap(int limit = 100) {
			mLimit = limit;
			mQueueKeys = new Queue<K>();
		}

		public void Put(K key, V value, KeyAlreadyExistAction action = KeyAlreadyExistAction.REPLACE) {
			lock (this) {
				// The check runs before the insert, so the map can reach limit+1 entries before
				// anything is removed.
				if (Count > mLimit) {
					for (int index = 0; index < mLimit / 2; index++) {
						Remove(mQueueKeys.Dequeue());
					}
				}
				mQueueKeys.Enqueue(key);
				base.Put(key, value, action);
			}
		}
	}
}
