/*
 * Sets the Slot156 slot parameters: a separated footer, and wild icons with ids 13 and 15 plus
 * every id in Slot156Constants.BaseGameSubstitutedIcons.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal class Slot156SlotParams : SeparatedResourceSlotParams
    {
        public Slot156SlotParams()
        {
            FooterType = FooterType.Separated;
            WildIcons.Add(new IconDescr(13));
            WildIcons.Add(new IconDescr(15));
            foreach (var iconDescr in Slot156Constants.BaseGameSubstitutedIcons)
            {
                WildIcons.Add(new IconDescr(iconDescr));
            }
        }
    }
}
