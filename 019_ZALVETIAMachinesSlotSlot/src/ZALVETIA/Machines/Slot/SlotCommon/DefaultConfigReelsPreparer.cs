using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The config's strips side by side as the reels game lays them, every reel cut to the shortest one: position i
    /// takes the i-th icon of each reel.
    /// </summary>
    public class DefaultConfigReelsPreparer : IConfigReelsPreparer
    {
        public virtual List<List<int>> PrepareReels(int[][] reels, IGraphicsSlotParams slotParams)
        {
            if (reels == null)
            {
                return null;
            }
            var length = reels.Min(reel => reel.Length);
            return Enumerable.Range(0, length).Select(i => reels.Select(reel => reel[i]).ToList()).ToList();
        }
    }
}
