/*
 * Turns an object into a string map of its fields by reflection, caching each type's field list; a
 * string dictionary is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EventStreaming.Utils
{
    internal class KeyValueFormatter
    {
        /// <summary>
        /// Guarded by _lock; it gains one entry per distinct type seen.
        /// </summary>
        private Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();
        private readonly object _lock = new object();

        public Dictionary<string, string> ToKeyValuePairs(object request)
        {
            var dict = request as Dictionary<string, string>;
            if (dict != null)
            {
                // The same instance is returned, not a copy.
                return dict;
            }

            var type = request.GetType();

            FieldInfo[] fields;
            lock (_lock)
            {
                if (!_cache.TryGetValue(type, out fields))
                {
                    _cache[type] = fields = type.GetRuntimeFields().ToArray();
                }
            }

            var result = new Dictionary<string, string>(fields.Length);
            foreach (var field in fields)
            {
                var value = field.GetValue(request);
                // Enums are written as their number rather than their name.
                if (field.FieldType.GetTypeInfo().IsEnum)
                {
                    result[field.Name] = ((int)value).ToString();
                }
                else if (value != null)
                {
                    result[field.Name] = value.ToString();
                }
                else
                {
                    // A null field is kept as a null entry, which the formatter skips so the
                    // configured value stays.
                    result[field.Name] = null;
                }
            }

            return result;
        }
    }
}
