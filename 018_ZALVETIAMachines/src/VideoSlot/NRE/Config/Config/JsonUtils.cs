using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.VideoSlot.NRE.Config.Config
{
    /// <summary>Reads a machine configuration's values by key, with the default given when the key is absent (or null).</summary>
    public static class JsonUtils
    {
        public static int ReadInt(this JObject json, string key, int defaultValue)
        {
            var token = Get(json, key);
            return token == null ? defaultValue : token.Value<int>();
        }

        public static float ReadFloat(this JObject json, string key, float defaultValue)
        {
            var token = Get(json, key);
            return token == null ? defaultValue : token.Value<float>();
        }

        public static T ReadObject<T>(this JObject json, string key, Func<T> defaultFactory)
        {
            var token = Get(json, key);
            return token == null ? defaultFactory() : token.ToObject<T>();
        }

        /// <summary>The array under the key; null when it is absent.</summary>
        public static T[] ReadArray<T>(this JObject json, string key)
        {
            return ReadArray(json, key, (T[])null);
        }

        public static T[] ReadArray<T>(this JObject json, string key, T[] defaultValue)
        {
            var token = Get(json, key);
            return token == null ? defaultValue : token.ToObject<T[]>();
        }

        public static T[] ReadArray<T>(this JObject json, string key, Func<T[]> defaultFactory)
        {
            var token = Get(json, key);
            return token == null ? defaultFactory() : token.ToObject<T[]>();
        }

        /// <summary>The object under the key read as a dictionary (enum keys by their names); null when it is absent.</summary>
        public static Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>(this JObject json, string key,
            Dictionary<TKey, TValue> defaultValue = null)
        {
            var token = Get(json, key);
            return token == null ? defaultValue : token.ToObject<Dictionary<TKey, TValue>>();
        }

        private static JToken Get(JObject json, string key)
        {
            var token = json?[key];
            return token == null || token.Type == JTokenType.Null ? null : token;
        }
    }
}
