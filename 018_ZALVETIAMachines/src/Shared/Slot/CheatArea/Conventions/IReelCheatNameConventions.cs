using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.CheatArea.Conventions
{
    public interface IReelCheatNameConventions
    {
        /// <summary>
        /// Maps a reel index to its cheat names. The valid index range is left to the
        /// implementation.
        /// </summary>
        List<string> GetCheatsForReel(int reelIndex);
    }
}
