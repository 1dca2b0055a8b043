using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The config's strips side by side, no reel cut: the strips run to the longest reel, a shorter reel going on
    /// from its start again (a strip is a loop), so that each reel spins all its icons.
    /// </summary>
    public class ShiftIconsConfigReelsPreparer : IConfigReelsPreparer
    {
        public List<List<int>> PrepareReels(int[][] reels, IGraphicsSlotParams slotParams)
        {
            if (reels == null)
            {
                return null;
            }
            var length = reels.Max(reel => reel.Length);
            return Enumerable.Range(0, length).Select(i => reels.Select(reel => reel[i % reel.Length]).ToList()).ToList();
        }
    }
}
