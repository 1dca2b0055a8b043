/*
 * Rewrites icon indexes before they reach the base enumerator, for both win tapes and initial
 * reels. Any index above MAX_ORDINARY_ICON_INDEX (11) becomes a random index from 3 to 11, and
 * indexes 11 and below pass through unchanged.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseIconEnumerator : DefaultIconEnumerator
    {
        private readonly Random _random = new Random();

        public DragonChaseIconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        {
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // Works on a copy, so the caller's sequence is left as it was; SetInitialReels instead
            // rewrites the given lists in place.
            var processedTapes = new List<int>(tapes);
            for (var i = 0; i < processedTapes.Count; i++)
            {
                CorrectionIconIndexes(processedTapes, i);
            }

            base.SetWinTapes(reel, processedTapes);
        }

        private void CorrectionIconIndexes(IList<int> icons, int i)
        {
            // Random.Next excludes its upper bound, so 12 gives at most 11; for example, a tape of
            // 4, 20, 7 becomes 4, r, 7 with r in 3..11.
            if (DragonChaseConstats.MAX_ORDINARY_ICON_INDEX < icons[i]) icons[i] = _random.Next(3, 12);
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            foreach (var reel in initialReels)
            {
                for (var i = 0; i < reel.Count; i++)
                {
                    CorrectionIconIndexes(reel, i);
                }
            }

            base.SetInitialReels(initialReels);
        }
    }
}
