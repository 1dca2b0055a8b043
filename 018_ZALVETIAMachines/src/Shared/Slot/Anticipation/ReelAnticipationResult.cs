/*
 * Holds one reel's anticipation as the calculators build it; both values are fixed at
 * construction.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>A reel that anticipates, and the icons it anticipates.</summary>
    public class ReelAnticipationResult : IReelAnticipationResult
    {
        public ReelAnticipationResult(int reelIndex, IList<int> anticipatedIcons)
        {
            ReelIndex = reelIndex;
            // Keeps the given list itself, and the calculators pass the same icon list to every
            // result.
            AnticipatedIcons = anticipatedIcons;
        }

        public int ReelIndex { get; }

        public IList<int> AnticipatedIcons { get; }
    }
}
