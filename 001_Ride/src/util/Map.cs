/*
 * A Dictionary with map-style helpers. Put either replaces or keeps an existing value, depending
 * on the action; Get returns default instead of throwing; PutAll and Replace copy whole
 * dictionaries through Put.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ride.util {
    [System.Serializable]
    public class Map<TKey, TValue> : Dictionary<TKey, TValue> {
        public Map() {
        }

        /// <summary>
        /// This constructor lets the [Serializable] Dictionary base restore its contents during
        /// deserialization.
        /// </summary>
        public Map(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public void PutAll(Dictionary<TKey, TValue> dictionary,
            KeyAlreadyExistAction action = KeyAlreadyExistAction.REPLACE) {
            if (dictionary == null) return;
            foreach (var item in dictionary) Put(item.Key, item.Value, action);
        }

        public void Replace(Dictionary<TKey, TValue> dictionary) {
            // Clearing first drops keys that are absent from the argument; a null argument leaves
            // the map empty.
            Clear();
            PutAll(dictionary, KeyAlreadyExistAction.REPLACE);
        }

        public void Put(TKey key, TValue value, KeyAlreadyExistAction action = KeyAlreadyExistAction.REPLACE) {
            if (ContainsKey(key)) {
                // Any action other than REPLACE keeps the existing value.
                if (action == KeyAlreadyExistAction.REPLACE) this[key] = value;
            }
            else {
                Add(key, value);
            }
        }

        public TValue Get(TKey key) {
            // A missing key and a stored default value both return default(TValue); use
            // ContainsKey to tell them apart.
            return ContainsKey(key) ? this[key] : default(TValue);
        }
    }
}
