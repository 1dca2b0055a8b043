/*
 * Turns an int back into the name of a public static constant on a type, including inherited
 * constants.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Telrania.Purchases.Utils
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Returns the first literal whose value equals the number, or the number as text when none
        /// does; for example, 7 with no match gives "7".
        /// </summary>
        public static string GetConstName(Type type, int constantValue)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                       .FirstOrDefault(fi => fi.IsLiteral && !fi.IsInitOnly && (int)fi.GetRawConstantValue() == constantValue)?.Name 
                    ?? constantValue.ToString();
        }
    }
}
