using System.Collections.Generic;
using System.Linq;

namespace Evtero.Ext
{
    /// <summary>
    /// The items of a list at the given indexes, in the indexes' order (as a slot switcher's mode picks its engines);
    /// the index of a list's first item that matches (-1 when none does).
    /// </summary>
    public static class IndexedItemsExtensions
    {
        public static int FirstIndexOf<T>(this IList<T> items, System.Func<T, bool> predicate)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public static IEnumerable<T> GetItemsByIndex<T>(this IList<T> items, IEnumerable<int> indexes)
        {
            return indexes.Select(index => items[index]);
        }
    }
}
