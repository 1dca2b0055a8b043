/*
 * Rewrites icon ids before they reach the default enumerator, for both win tapes and initial
 * reels. Ids 18 to 26 become id - 15, and on reel 2 any lady icon becomes 1, matching
 * Slot117ActionPlanBuilder's drawable id mapping.
 */
using System.Collections.Generic;
using System.Linq;

using Evtero.Scene.V3;

using ZALVETIA.Machines.Slot.SlotCommon.Slot117;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    class Slot117IconEnumerator : ReelsEngine.DefaultIconEnumerator
    {
        public Slot117IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount) { }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // Copied into a list so the ids can be rewritten before the base sees them.
            var iconsIdxs = tapes.ToList();

            this.ReplaceWildIcons(reel, iconsIdxs);

            base.SetWinTapes(reel, iconsIdxs);
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            // Rewrites the caller's lists in place, so the passed initial reels keep the changed
            // ids.
            for (int i = 0; i < initialReels.Count; i++)
            {
                ReplaceWildIcons(i, initialReels[i]);
            }

            base.SetInitialReels(initialReels);
        }

        private void ReplaceWildIcons(int reel, List<int> icons)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i] >= 18 && icons[i] <= 26)
                {
                    // For example 18 becomes 3 and 26 becomes 11.
                    icons[i] -= 15;
                }
            }

            //ВОФ ползунок
            if (reel == 2)
            {
                if (icons.Exists(icon => Slot117Constants.WOF_LADY_INDEXES.Contains(icon)))
                {
                    for (int i = 0; i < icons.Count; i++)
                    {
                        if (Slot117Constants.WOF_LADY_INDEXES.Contains(icons[i]))
                        {
                            icons[i] = 1;
                        }
                    }
                }
            }
        }
    }
}
