using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Places a wild of WildSize cells on its reel for the win lines' wild animations: a stack that starts at the
    /// top row with fewer cells than the wild is the wild's lower part (its top lies above the reel), any other
    /// starts at its row. The wild's icon is the one on the reels.
    /// </summary>
    public class BaseWildEnumerator : IWildEnumerator
    {
        public BaseWildEnumerator(int wildSize)
        {
            WildSize = wildSize;
        }

        public int WildSize { get; private set; }

        public int GetIconPosition(int lineIndex, int wildCount)
        {
            return lineIndex < 1 && wildCount < WildSize ? -(WildSize - wildCount) : lineIndex;
        }

        public int GetIconIndex(int icon, int reelIndex, List<List<int>> viewReels)
        {
            return icon;
        }
    }
}
