/*
 * Base jackpot panel helper variant with a list of jackpot icon ids in place of
 * IJackpotPanelHelper's single JackpotIconId.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot
{
    public interface IMultiIconsJackpotPanelHelper : IBaseJackpotPanelHelper
    {
        IList<int> JackpotIconIds { get; }
    }
}
