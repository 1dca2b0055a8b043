/*
 * Orders icons by their position in the upper draw-order list, and falls back to the base
 * comparison when two icons share a position.
 */
using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot102
{
    internal class UpperOrderedIconsComparer : DefaultIconsComparer
    {
        public UpperOrderedIconsComparer(List<int> upperDrawOrderIcons) : base(upperDrawOrderIcons)
        {
        }

        public override int Compare(IconsInfo a, IconsInfo b)
        {
            var upperIndexA = _upperDrawOrderIcons.IndexOf(a.Id);
            var upperIndexB = _upperDrawOrderIcons.IndexOf(b.Id);

            if (upperIndexA == upperIndexB)
            {
                return CompareTo(a, b);
            }

            // IndexOf gives -1 for an unlisted icon, so it sorts before listed ones; with list {5,
            // 7}, icon 7 (index 1) sorts after icon 5 (index 0).
            return upperIndexA > upperIndexB ? 1 : -1;
        }
    }
}
