/*
 * Copies every pair of one dictionary into another; a key already present goes to the
 * destination's own Add, which for Dictionary throws.
 */
using System.Collections.Generic;

namespace HttpServer
{
    public static class DictionaryExt
    {
        public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> destination, IDictionary<TKey, TValue> source)
        {
            foreach(var m in source)
                destination.Add(m);
        }

        public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> destination, IReadOnlyDictionary<TKey,TValue> source)
        {
            foreach (var m in source)
                destination.Add(m);
        }
    }
}
