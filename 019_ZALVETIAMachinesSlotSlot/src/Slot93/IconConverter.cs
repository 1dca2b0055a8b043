/*
 * Trims icon 12 at the ends of four-entry reels to icon 3, and transposes grids of reels.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal static class IconConverter
    {
        public static void TransformReel(List<int> reel)
        {
            // Needs at least four entries. A 12 at either end becomes 3 if it stands alone or
            // starts a run of exactly three, so 12, 12, 12, 5 becomes 3, 12, 12, 5. Both 12, 12,
            // 5, 5 and four 12s stay unchanged.
            if (reel[0] == 12)
            {
                if (reel[1] != 12 || reel[1] == 12 && reel[2] == 12 && reel[3] != 12)
                {
                    reel[0] = 3;
                }
            }

            if (reel[3] == 12)
            {
                if (reel[2] != 12 || reel[2] == 12 && reel[1] == 12 && reel[0] != 12)
                {
                    reel[3] = 3;
                }
            }
        }

        public static void TransformReels(List<List<int>> reels)
        {
            if (reels == null)
            {
                return;
            }

            foreach (List<int> reel in reels)
            {
                TransformReel(reel);
            }
        }

        public static List<List<int>> FlipReels(List<List<int>> reels)
        {
            var result = new List<List<int>>();
            // One result list per entry of the first reel, each holding that position from every
            // reel, so 5 reels of 4 become 4 lists of 5.
            for (int i = 0; i < reels[0].Count; i++)
            {
                result.Add(new List<int>());
                for (int j = 0; j < reels.Count; j++)
                {
                    result[i].Add(reels[j][i]);
                }
            }

            return result;
        }
    }
}
