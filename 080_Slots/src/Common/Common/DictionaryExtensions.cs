using System.Collections.Generic;

namespace Slots.Common.Common
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The key's value, or the default when the dictionary has no such key.
        /// </summary>
        public static TValue GetWithDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return key != null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
