/*
 * Sets up five jackpots that are active only for free-spins mode id -1, and treats no reel icon as
 * a jackpot icon.
 */
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot151.Jackpot
{
    public class Slot151JackpotPanelHelper : BaseJackpotPanelHelper, IBaseJackpotPanelHelper
    {
        public int JackpotsCount => 5;

        public bool IsJackpotActive(int freeSpinsModeId)
        {
            return freeSpinsModeId == -1;
        }

        public override bool IsJackpotIcon(int icon)
        {
            return false;
        }
    }
}
