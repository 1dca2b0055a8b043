using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot77
{
    /// <summary>
    /// The parameters of the jackpot machines (103's builder starts from them and sets its bonus icons and scenes):
    /// the bonus icons that their action plans frame, and the stacked icons, whose longest stack the reels' braking
    /// makes room for.
    /// </summary>
    public class JekyllsJackpotGraphicsSlotParams : DefaultGraphicsSlotParams, ICustomBonusGraphicsSlotParams,
        IStackedIconsSlotParams
    {
        public new List<int> BonusIcons { get; set; } = new List<int>();

        /// <summary>The wild (2) stacked over the three rows unless a machine names its own (an invented default).</summary>
        public List<IconDescr> StackedIcons { get; set; } = new List<IconDescr> { new IconDescr(2, 3) };
    }
}
