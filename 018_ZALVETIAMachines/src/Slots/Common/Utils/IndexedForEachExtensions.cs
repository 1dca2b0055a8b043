using System;
using System.Collections.Generic;

namespace Slots.Common.Utils
{
    public static class IndexedForEachExtensions
    {
        /// <summary>Runs the action on each item with its index (0, 1, 2...) in the order they come.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in items)
            {
                action(item, index++);
            }
        }
    }
}
