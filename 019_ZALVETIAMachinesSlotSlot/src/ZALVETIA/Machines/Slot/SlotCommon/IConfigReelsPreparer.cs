using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Lays a game config's reel strips (one array a reel) out as the icon enumerator spins them: one list a strip
    /// position, each holding that position's icon on every reel.
    /// </summary>
    public interface IConfigReelsPreparer
    {
        List<List<int>> PrepareReels(int[][] reels, IGraphicsSlotParams slotParams);
    }
}
