/*
 * Message carrying the icon ids to highlight in hotspots, holding the list it was given.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    using System.Collections.Generic;

    public class HighlightIconsInHotspotsEvent
    {
        public HighlightIconsInHotspotsEvent(IReadOnlyList<int> iconIds)
        {
            this.IcondIds = iconIds;
        }

        public IReadOnlyList<int> IcondIds { get; }
    }
}
