using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot
{
    /// <summary>
    /// What a jackpot panel's helper reads on the reels, from which icons it takes as jackpot icons; its progressive
    /// states are counted from 1.
    /// </summary>
    public abstract class BaseJackpotPanelHelper
    {
        public virtual int JackpotProgressiveStateStartId => 1;

        public abstract bool IsJackpotIcon(int icon);

        public bool IsJackpotIconOnReel(List<List<int>> viewReels, int reelIndex)
        {
            return reelIndex >= 0 && reelIndex < viewReels.Count && viewReels[reelIndex].Any(IsJackpotIcon);
        }

        public bool IsJackpotIconOnLastReel(List<List<int>> viewReels)
        {
            return IsJackpotIconOnReel(viewReels, viewReels.Count - 1);
        }
    }
}
