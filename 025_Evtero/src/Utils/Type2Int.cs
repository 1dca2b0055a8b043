/*
 * Hands out dense integer ids starting at 0. Type2Int keys them by Type, and Class2Int keys them
 * by any value under a comparer the caller gives. Registering a known key returns its id again,
 * while a new key takes the next id, so the second distinct key gets 1 and LastFreeId equals the
 * number of keys registered. Lookups and registration run under a lock on the dictionary, and the
 * 50 only sets its starting size.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    public class Type2Int
    {
        private readonly Dictionary<Type, int> _dictionary = new Dictionary<Type, int>(50);
        private int _lastFreeId;

        public int LastFreeId => _lastFreeId;

        public int GetIntType<T>()
        {
            return GetIntType(typeof(T));
        }

        public int GetIntType(Type type)
        {
            int result;
            lock (_dictionary)
            {
                if (!_dictionary.TryGetValue(type, out result))
                {
                    // GetIntType never registers anything, so an unknown type throws here.
                    throw new InvalidOperationException("int type not registered");
                }
            }
            return result;
        }

        public int RegisterType<T>()
        {
            return RegisterType(typeof(T));
        }

        public int RegisterType(Type type)
        {
            int result;
            lock (_dictionary)
            {
                if (!_dictionary.TryGetValue(type, out result))
                {
                    result = _lastFreeId;
                    _dictionary.Add(type, result);
                    _lastFreeId++;
                }
            }
            return result;
        }

        public static readonly Type2Int Default = new Type2Int();

    }

    public class Class2Int<T>
    {
        private readonly Dictionary<T, int> _dictionary;
        private int _lastFreeId;

        public Class2Int(IEqualityComparer<T> comparer)
        {
            // Dictionary treats a null comparer as the default equality comparer for T.
            _dictionary = new Dictionary<T, int>(50, comparer);
        }

        public int LastFreeId => _lastFreeId;

        public int RegisterType(T value)
        {
            int result;
            lock (_dictionary)
            {
                if (!_dictionary.TryGetValue(value, out result))
                {
                    result = _lastFreeId;
                    _dictionary.Add(value, result);
                    _lastFreeId++;
                }
            }
            return result;
        }
    }
}
