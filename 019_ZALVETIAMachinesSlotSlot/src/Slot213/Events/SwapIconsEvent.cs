using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>The stopped reels' icons to swap (all where none is listed) for one of the replacing icons.</summary>
    public class SwapIconsEvent
    {
        public SwapIconsEvent(IList<int> icons, IList<int> replacableIcons)
        {
            Icons = icons;
            ReplacableIcons = replacableIcons;
        }

        public IList<int> Icons { get; }

        public IList<int> ReplacableIcons { get; }
    }
}
