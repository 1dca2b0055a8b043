using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot242
{
    /// <summary>What Slot424's engines take of machine 242's helpers: an item of a list, drawn at random.</summary>
    public static class Slot242Helper
    {
        private static readonly Random Random = new Random();

        public static T GetRandomItem<T>(IList<T> items)
        {
            return items[Random.Next(items.Count)];
        }
    }
}
