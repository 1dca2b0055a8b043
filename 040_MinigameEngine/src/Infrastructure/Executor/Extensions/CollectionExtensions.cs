/*
 * Index lookup that returns the first element, or the default for an empty list, when the index is
 * at or past the end; index 5 on a three-item list returns item 0.
 */
namespace MinigameEngine.Infrastructure.Executor.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    public static class CollectionExtensions
    {
        public static T GetValueByIndex<T>(this IReadOnlyList<T> collection, int index)
        {
            if (collection.Count <= index)
            {
                return collection.FirstOrDefault();
            }

            return collection[index];
        }
    }
}
