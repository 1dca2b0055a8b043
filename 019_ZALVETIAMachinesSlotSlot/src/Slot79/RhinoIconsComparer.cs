/*
 * Orders icons so that ids in the reverse list sort after all others. Two reverse icons compare in
 * the inverse of CompareTo's order. Any other pair falls back to the default comparer, which is
 * built with the upper draw-order list.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
    class RhinoIconsComparer : DefaultIconsComparer
    {
        readonly List<int> _reverseIcons;

        public RhinoIconsComparer(List<int> reverseIcons,List<int> upperDrawOrderIcons)
            : base(upperDrawOrderIcons)
        {
            _reverseIcons = reverseIcons;
        }

        public override int Compare(IconsInfo a, IconsInfo b)
        {
            var firstIsReverse = _reverseIcons.Contains(a.Id);
            var secondIsReverse = _reverseIcons.Contains(b.Id);

            // Swapping the arguments inverts CompareTo, so reverse icons order opposite to normal
            // icons.
            if (firstIsReverse && secondIsReverse)
                return CompareTo(b, a);
            
            // A positive result places the reverse icon a after b.
            if(firstIsReverse)
                return 1;
            
            if(secondIsReverse)
                return -1;

            return base.Compare(a, b);
        }
    }
}
