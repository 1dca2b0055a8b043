using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Jackpot
{
    /// <summary>Machine 177's six jackpots, played for out of free spins, won by its rapid fire icons (12, 13).</summary>
    internal class Slot177JackpotPanelHelper : BaseJackpotPanelHelper, IBaseJackpotPanelHelper
    {
        public int JackpotsCount => Slot177Constants.JackpotsCount;

        public bool IsJackpotActive(int freeSpinsModeId)
        {
            return freeSpinsModeId == -1;
        }

        public override bool IsJackpotIcon(int icon)
        {
            return Slot177Constants.JackpotIconIds.Contains(icon);
        }
    }
}
