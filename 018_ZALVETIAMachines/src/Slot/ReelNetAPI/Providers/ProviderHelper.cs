/*
 * Transposes a reel-major symbol grid into a row-major one: entry [reel][row] moves to
 * [row][reel], so 3 reels of 5 symbols become 5 rows of 3.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.ReelNetAPI.Providers
{
    static class ProviderHelper
    {
        public static List<List<int>> FlipReels(List<List<int>> reels)
        {
            var newReels = new List<List<int>>();
            // The row count comes from reels[0], so an empty outer list throws, and every reel
            // needs at least that many entries.
            for (int rowIndex = 0; rowIndex < reels[0].Count; rowIndex++)
            {
                newReels.Add(new List<int>());
                for (int reelIndex = 0; reelIndex < reels.Count; reelIndex++)
                {
                    newReels[rowIndex].Add(reels[reelIndex][rowIndex]);
                }
            }
            return newReels;
        }
    }
}
