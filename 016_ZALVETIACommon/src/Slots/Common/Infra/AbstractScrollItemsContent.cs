using System;
using System.Collections.Generic;
using System.Linq;

namespace Slots.Common.Infra
{
    /// <summary>
    /// The items of a scrolling list, by their names, and the one that it starts on; a list tells how many of them
    /// show at once.
    /// </summary>
    public abstract class AbstractScrollItemsContent
    {
        protected AbstractScrollItemsContent(IReadOnlyList<string> items)
        {
            Items = items;
        }

        public IReadOnlyList<string> Items { get; private set; }

        /// <summary>
        /// The index of the item that the list starts on (the first where the value is none of them).
        /// </summary>
        public int StartIndex { get; private set; }

        public abstract int MaxVisibleCount { get; }

        protected void Initialize(IReadOnlyList<string> items, string value)
        {
            Items = items;
            StartIndex = Math.Max(0, items.ToList().IndexOf(value));
        }
    }
}
