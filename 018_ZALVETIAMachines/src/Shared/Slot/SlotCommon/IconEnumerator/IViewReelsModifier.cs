using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator
{
    /// <summary>
    /// Changes a view's icons in place (a view: a list of reels of icon ids).
    /// </summary>
    public interface IViewReelsModifier
    {
        void Modify(List<List<int>> viewReels);
    }

    public static class ViewReelsModifierExtensions
    {
        /// <summary>
        /// The view changed by the modifier (the same list, for the next call).
        /// </summary>
        public static List<List<int>> ApplyModifier(this List<List<int>> viewReels, IViewReelsModifier modifier)
        {
            modifier.Modify(viewReels);
            return viewReels;
        }
    }

    /// <summary>
    /// Each icon of the pool becomes one of the icons, drawn at random cell by cell.
    /// </summary>
    public class ReplacePoolIconsWithRandomIconViewReelsModifier : IViewReelsModifier
    {
        private readonly ICollection<int> _pool;
        private readonly IList<int> _icons;

        public ReplacePoolIconsWithRandomIconViewReelsModifier(IEnumerable<int> pool, IList<int> icons)
        {
            _pool = new HashSet<int>(pool);
            _icons = icons;
        }

        public void Modify(List<List<int>> viewReels)
        {
            foreach (var reel in viewReels)
            {
                for (var line = 0; line < reel.Count; line++)
                {
                    if (_pool.Contains(reel[line]))
                    {
                        reel[line] = _icons.RandomElement();
                    }
                }
            }
        }
    }
}
