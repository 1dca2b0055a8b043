using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels' icons' draw order with sticky icons drawn above all others (92's sticky
    /// transformation, 158's sticky wilds), then the upper icons, then the engine's order.
    /// </summary>
    public class StickyIconsComparer : DefaultIconsComparer
    {
        protected readonly IList<int> _stickyIndexes;

        public StickyIconsComparer(List<int> upperDrawOrderIcons, IList<int> stickyIndexes)
            : base(upperDrawOrderIcons)
        {
            _stickyIndexes = stickyIndexes;
        }

        public override int Compare(IconsInfo a, IconsInfo b)
        {
            var isStickyA = _stickyIndexes.Contains(a.Id);
            if (isStickyA != _stickyIndexes.Contains(b.Id))
            {
                return isStickyA ? 1 : -1;
            }

            return base.Compare(a, b);
        }
    }
}
