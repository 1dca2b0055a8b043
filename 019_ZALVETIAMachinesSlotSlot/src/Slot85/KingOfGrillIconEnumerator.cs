/*
 * Rewrites icon ids before the base enumerator sees them: transformable ids 11 to 18 drop by
 * TRANSFORM_OFFSET, and the two multiplier wild ids become the plain wild id. This applies to both
 * win tapes and initial reels.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    internal class KingOfGrillIconEnumerator : DefaultIconEnumerator
    {
        public KingOfGrillIconEnumerator(int reelCount, int lineCount)
            : base(reelCount, lineCount)
        {
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // Works on a copy, so the caller's tapes stay unchanged, unlike SetInitialReels, which
            // edits the given lists in place.
            var valueIcons = new List<int>(tapes);
            for (var i = 0; i < valueIcons.Count; i++)
            {
                CherkForIconsTransformed(valueIcons, i);
            }
            base.SetWinTapes(reel, valueIcons);
        }

        private static void CherkForIconsTransformed(IList<int> icons, int i)
        {
            if (KingOfGrillConstants.ICONS_TRANSFORM_TO_WILD.Contains(icons[i]))
            {
                // E.g. 14 becomes 6, and 19 or 20 become 2; ids outside both sets are left as they
                // are.
                icons[i] -= KingOfGrillConstants.TRANSFORM_OFFSET;
                
            }
            else if (icons[i] == KingOfGrillConstants.WILD_MULTIPLIER_X2
                     || icons[i] == KingOfGrillConstants.WILD_MULTIPLIER_X3)
            {
                icons[i] = KingOfGrillConstants.WILD_NORMAL;
            }
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            foreach (var initialReel in initialReels)
            {
                for (var i = 0; i < initialReel.Count; i++)
                {
                    CherkForIconsTransformed(initialReel, i);
                }
            }
            base.SetInitialReels(initialReels);
        }
    }
}
