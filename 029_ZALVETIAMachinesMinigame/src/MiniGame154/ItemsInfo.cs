/*
 * Collects selected item entries in insertion order; the summed level amount and the id list are
 * recomputed from the list on every read.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.MiniGame154
{
    public class ItemsInfo
    {
        private readonly List<ItemInfo> _selectedItems = new List<ItemInfo>();

        public int LevelAmount => _selectedItems.Sum(item => item.LevelAmount);

        /// <summary>
        /// This is a fresh array snapshot, so later Add calls do not change it and adding to it
        /// throws.
        /// </summary>
        public IList<int> SelectedIndexes => _selectedItems.Select(item => item.Id).ToArray();

        /// <summary>
        /// An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public ItemInfo this[int index] => _selectedItems[index];

        public void Add(ItemInfo info)
        {
            _selectedItems.Add(info);
        }

        public void Clear()
        {
            _selectedItems.Clear();
        }
    }
}
