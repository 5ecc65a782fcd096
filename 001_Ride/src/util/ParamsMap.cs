using System;

namespace Ride.util {
    public class ParamsMap : Map<String, String> {
        /// <summary>
        /// This hides the base Get; with the same key both return null when it is missing.
        /// </summary>
        public String Get(String key) {
            return ContainsKey(key) ? this[key] : null;
        }

        public ParamsMap Put(String key, String value) {
            Put(key, value, KeyAlreadyExistAction.REPLACE);
            return this;
        }

        public ParamsMap Put(string key, float value) {
            // Formatted with the invariant culture, so the decimal mark is always a point.
            return Put(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "");
        }
    }
}
