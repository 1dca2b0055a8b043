using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace Evtero.Ext
{
    /// <summary>
    /// An enum member's text as its [Value] attribute names it (its own name where it has none),
    /// and the member that a text names.
    /// </summary>
    public static class EnumExtensions
    {
        private static readonly ConcurrentDictionary<Enum, string> Texts = new ConcurrentDictionary<Enum, string>();

        public static string String(this Enum value)
        {
            return Texts.GetOrAdd(value, v =>
            {
                var name = v.ToString();
                var field = v.GetType().GetField(name);
                return field?.GetCustomAttribute<ValueAttribute>()?.Value ?? name;
            });
        }

        /// <summary>
        /// The member's text, as the machines that read it by this name call it (String).
        /// </summary>
        public static string Value(this Enum value) => value.String();

        /// <summary>
        /// The member whose text is the given one; defaultValue where none is.
        /// </summary>
        public static T ParseValuedEnum<T>(this string value, T defaultValue = default(T), bool ignoreCase = false)
            where T : struct, Enum
        {
            if (value == null)
            {
                return defaultValue;
            }

            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (T member in Enum.GetValues(typeof(T)))
            {
                if (string.Equals(member.String(), value, comparison))
                {
                    return member;
                }
            }

            return defaultValue;
        }
    }
}
