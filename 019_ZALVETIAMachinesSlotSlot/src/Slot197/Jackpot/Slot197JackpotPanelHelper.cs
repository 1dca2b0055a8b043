/*
 * Configures the panel for three jackpots whose progressive state ids start at 0, marks them
 * active in every free spins mode, and answers false to every reel icon check.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Jackpot
{
    public class Slot197JackpotPanelHelper : IBaseJackpotPanelHelper
    {
        public virtual int JackpotsCount => 3;
        public virtual int JackpotProgressiveStateStartId => 0;

        public bool IsJackpotActive(int freeSpinsModeId) => true;

        public bool IsJackpotIconOnReel(List<List<int>> viewReels, int reelIndex) => false;

        public bool IsJackpotIconOnLastReel(List<List<int>> viewReels) => false;

        public bool IsJackpotIcon(int icon) => false;
    }
}
