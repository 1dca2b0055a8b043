/*
 * Orders icon entries by vertical position. Entries on the same Y are ordered by their icon's
 * DrawOrder, unless either icon is null, in which case they compare equal.
 */
using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Core.ReelsSceneObjects
{
    internal class IconComparer : IComparer<IconsInfo>
    {
        public int Compare(IconsInfo a, IconsInfo b)
        {
            var comprY = a.Position.Y.CompareTo(b.Position.Y);
            if (comprY != 0 || a.Icon == null || b.Icon == null)
            {
                return comprY;
            }
            return a.Icon.DrawOrder.CompareTo(b.Icon.DrawOrder);
        }
    }
}
