/*
 * Wraps Newtonsoft.Json serialization in static helpers; FromJson turns any failure into
 * default(T). A custom contract resolver exposes every instance property and field, public or not,
 * as readable and writable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ride.util {
    public static class JsonUtils {
        private static JsonSerializerSettings _jsonSerializerSettings;

        /// <summary>
        /// The settings object is created lazily on first use and kept in a static field.
        /// </summary>
        public static String ToJson(Object obj) {
            if (_jsonSerializerSettings == null)
                _jsonSerializerSettings = new JsonSerializerSettings
                    { ContractResolver = new ForceJsonSerializePrivatesResolver() };
            return JsonConvert.SerializeObject(obj);
        }

        public static String ToJson<T>(this List<T> list) {
            // The cast selects the object overload, so this extension does not call itself.
            return ToJson((Object)list);
        }

        /// <summary>
        /// Failure returns default(T): null for reference types and 0 for numbers. A warning is
        /// logged only when ignoreError is true.
        /// </summary>
        public static T FromJson<T>(String json, bool ignoreError = false) {
            try {
                if (_jsonSerializerSettings == null)
                    _jsonSerializerSettings = new JsonSerializerSettings
                        { ContractResolver = new ForceJsonSerializePrivatesResolver() };
                return JsonConvert.DeserializeObject<T>(json);
            } catch (Exception e) {
                if (ignoreError)
                    LogHelper.Warn("fromJsonException", e);
            }

            return default(T);
        }
    }

    public class ForceJsonSerializePrivatesResolver : DefaultContractResolver {
        /// <summary>
        /// Private fields declared in base classes are not returned by GetFields on the derived
        /// type, so only the type's own private members are added.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var list = new List<JsonProperty>();
            list.AddRange(props.Select(prop => base.CreateProperty(prop, memberSerialization)));
            list.AddRange(
                type
                    .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Select(field => base.CreateProperty(field, memberSerialization)));
            // Forcing both flags lets members with no public getter or setter be written and read.
            list.ForEach(p => {
                p.Writable = true;
                p.Readable = true;
            });
            return list;
        }
    }
}
