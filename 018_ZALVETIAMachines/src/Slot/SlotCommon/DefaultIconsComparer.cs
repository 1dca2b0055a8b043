using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels' icons' draw order with some icons drawn above all others: the upper icons after the rest, and
    /// otherwise the engine's order (by row, then by the icon's own draw order).
    /// </summary>
    public class DefaultIconsComparer : IComparer<IconsInfo>
    {
        protected readonly List<int> _upperDrawOrderIcons;

        public DefaultIconsComparer(List<int> upperDrawOrderIcons)
        {
            _upperDrawOrderIcons = upperDrawOrderIcons ?? new List<int>();
        }

        public virtual int Compare(IconsInfo a, IconsInfo b)
        {
            var isUpperA = _upperDrawOrderIcons.Contains(a.Id);
            var isUpperB = _upperDrawOrderIcons.Contains(b.Id);
            if (isUpperA == isUpperB)
            {
                return CompareTo(a, b);
            }

            return isUpperA ? 1 : -1;
        }

        /// <summary>The engine's order: by row, then by the icon's draw order.</summary>
        public static int CompareTo(IconsInfo a, IconsInfo b)
        {
            var result = a.Position.Y.CompareTo(b.Position.Y);
            if (result != 0 || a.Icon == null || b.Icon == null)
            {
                return result;
            }

            return a.Icon.DrawOrder.CompareTo(b.Icon.DrawOrder);
        }
    }
}
