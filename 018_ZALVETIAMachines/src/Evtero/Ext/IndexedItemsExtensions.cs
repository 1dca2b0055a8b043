using System.Collections.Generic;
using System.Linq;

namespace Evtero.Ext
{
    /// <summary>
    /// The items of a list at the given indexes, in the indexes' order (as a slot switcher's mode picks its engines).
    /// </summary>
    public static class IndexedItemsExtensions
    {
        public static IEnumerable<T> GetItemsByIndex<T>(this IList<T> items, IEnumerable<int> indexes)
        {
            return indexes.Select(index => items[index]);
        }
    }
}
