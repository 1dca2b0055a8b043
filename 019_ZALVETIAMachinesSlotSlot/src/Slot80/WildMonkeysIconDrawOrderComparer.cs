/*
 * Orders icons for drawing: icons with Id 1 come after all others, and within each group icons are
 * sorted by X position, then by Y.
 */
using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysIconDrawOrderComparer : IComparer<IconsInfo>
    {
        public int Compare(IconsInfo a, IconsInfo b)
        {
            var aNeedTransformIcon = 1 == a.Id;
            var bNeedTransformIcon = 1 == b.Id;
            if (aNeedTransformIcon == bNeedTransformIcon)
            {
                var xCompareResult = a.Position.X.CompareTo(b.Position.X);
                return xCompareResult != 0 ? xCompareResult : a.Position.Y.CompareTo(b.Position.Y);
            }
            // Example: an Id 1 icon at X 0 against an Id 5 icon at X 9 returns 1, so the Id 1 icon
            // sorts later.
            return aNeedTransformIcon ? 1 : -1;
        }
    }
}
