// Stands in for the Linq.Extras library's enumerable extensions: the list built with a known capacity.
using System.Collections.Generic;

namespace Linq.Extras
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Like Enumerable.ToList, with the list's room for capacity items made at once.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> source, int capacity)
        {
            var list = new List<T>(capacity);
            list.AddRange(source);
            return list;
        }
    }
}
