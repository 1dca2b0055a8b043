/*
 * Provides a string-keyed store of values of any type, with every read and write serialized on one
 * private lock. Reads are typed: a lookup succeeds only when the key exists and the stored object
 * is a T. A value stored under one type therefore reads as missing when it is requested as an
 * unrelated type.
 */
using System.Collections.Generic;

namespace Nucleus
{
    public class NucleusContext
    {
        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, object> _keyValueStore = new Dictionary<string, object>();

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (_syncRoot)
            {
                // A stored null never satisfies "is T", so a key set to null reports false and
                // yields default(T).
                if (_keyValueStore.TryGetValue(key, out var v) && v is T t)
                {
                    value = t;
                    return true;
                }

                value = default(T);
                return false;
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            return !TryGetValue<T>(key, out var value) ? defaultValue : value;
        }
        
        public void SetValue<T>(string key, T value)
        {
            lock (_syncRoot)
            {
                // The indexer overwrites any existing entry for the key, replacing it rather than
                // throwing on a duplicate.
                _keyValueStore[key] = value;
            }
        }
    }
}
