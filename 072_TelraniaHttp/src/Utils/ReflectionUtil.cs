/*
 * Caches the field list of each type, keyed by type, behind one lock so concurrent callers can
 * share the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telrania.Http.Utils
{
    /// <summary>
    /// Class to cache re-usable reflection calls.
    /// </summary>
    internal static class ReflectionUtil
    {
        private static readonly Dictionary<System.Type, FieldInfo[]> Cache = new Dictionary<System.Type, FieldInfo[]>();
        private static readonly object SyncObj = new object();

        /// <summary>Seamless retrieval of all the fields in an object.</summary>
        public static FieldInfo[] GetFields(object obj)
        {
            // A null obj throws from GetType.
            return GetFields(obj.GetType());
        }

        public static FieldInfo[] GetFields<T>()
        {
            return GetFields(typeof(T));
        }

        public static FieldInfo[] GetFields(System.Type type)
        {
            lock (SyncObj)
            {
                if (!Cache.TryGetValue(type, out var value))
                {
                    // The first call for a type stores the array, and every later call returns
                    // that same array instance, so callers must not modify it.
                    Cache[type] = value = type.GetRuntimeFields().ToArray();
                }

                return value;
            }
        }

    }
}
