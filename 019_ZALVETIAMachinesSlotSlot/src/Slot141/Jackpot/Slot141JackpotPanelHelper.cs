using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot
{
    /// <summary>
    /// Machine 141's jackpot panel's helper: four jackpots, played for
    /// out of free spins, won by its doubloons, icons 12 and 13 (the count and the icons are invented: no file gives them).
    /// </summary>
    internal class Slot141JackpotPanelHelper : BaseJackpotPanelHelper, IMultiIconsJackpotPanelHelper
    {
        public int JackpotsCount => 4;

        public IList<int> JackpotIconIds { get; } = new List<int> { 12, 13 };

        public bool IsJackpotActive(int freeSpinsModeId)
        {
            return freeSpinsModeId == -1;
        }

        public override bool IsJackpotIcon(int icon)
        {
            return JackpotIconIds.Contains(icon);
        }
    }
}
