    /*
     * Lookups that return a default instead of throwing when a key is missing, for JsonObject and
     * for Newtonsoft JObject and JToken, plus a null-or-empty check for lists.
     */
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using Newtonsoft.Json.Linq;
    using RestSharp;

    namespace Ride.util
    {
        internal static class JsonObjectExtensions
        {
            public static T tryGet<T>(this JsonObject obj, string key)
            {
                if (obj.ContainsKey(key))
                {
                    // The cast is a direct unbox or reference conversion, so a stored value of
                    // another type throws. For example, a boxed long read with tryGet<int> throws
                    // InvalidCastException instead of returning the default.
                    return (T) obj[key];
                }

                return default(T);
            }

            public static JToken tryGet(this JObject obj, string key)
            {
                if (obj.ContainsKey(key))
                {
                    return obj[key];
                }

                return null;
            }

            public static string tryGetString(this JToken j, string key)
            {
                try
                {
                    // A missing key makes a JObject indexer return null and ToString throw. The
                    // catch turns that, a null token, and tokens with no name indexer into null.
                    return j[key].ToString();
                }
                catch (Exception)
                {
                    return null;
                }
            }

            public static float tryGetFloat(this JToken j, string key)
            {
                // Reads through tryGetString, so a missing key reaches DecimalUtils.Parse as null.
                return DecimalUtils.Parse(j.tryGetString(key));
            }
        }

        internal static class ListExtensions
        {
            public static bool IsEmpty<T>(this List<T> list)
            {
                // A null list counts as empty, so this can be called on a null reference through
                // extension syntax.
                return list == null || list.Count == 0;
            }
        }
    }
