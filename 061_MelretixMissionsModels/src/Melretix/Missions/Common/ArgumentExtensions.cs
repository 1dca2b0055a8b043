/*
 * Argument guards for strings and objects that throw the standard argument exceptions, naming the
 * parameter.
 */
using System;

namespace Melretix.Missions.Common
{
    internal static class ArgumentExtensions
    {
        public static void ThrowIfNullOrWhiteSpace(this string value, string name)
        {
            // Empty and whitespace-only strings fail as well as null, all with ArgumentException.
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value cannot be null, empty or whitespace.", name);
        }

        public static void ThrowIfNull(this object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }
}
