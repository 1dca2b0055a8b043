using System.Collections.Generic;

namespace Evtero
{
    public static class ReadOnlyListExtension
    {
        /// <summary>
        /// The list's items as an array: the array itself when the list is one, else a copy.
        /// </summary>
        public static T[] GetArray<T>(this IReadOnlyList<T> list)
        {
            if (list is T[] array)
                return array;
            var result = new T[list.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = list[i];
            return result;
        }
    }
}
