/*
 * Two jackpot panel helper contracts: the base one answers questions about jackpot count,
 * progressive state start id, free spins mode and icons on view reels, and the derived one adds
 * one jackpot icon id.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot
{
    public interface IBaseJackpotPanelHelper
    {
        int JackpotsCount { get; }
        int JackpotProgressiveStateStartId { get; }
        bool IsJackpotActive(int freeSpinsModeId);
        bool IsJackpotIconOnReel(List<List<int>> viewReels, int reelIndex);
        bool IsJackpotIconOnLastReel(List<List<int>> viewReels);
        bool IsJackpotIcon(int icon);
    }
    public interface IJackpotPanelHelper : IBaseJackpotPanelHelper
    {
        int JackpotIconId { get; }
    }
}
