/*
 * Replaces random-wild icon IDs with random ordinary icon IDs before the base enumerator gets the
 * reel data. The replacement is done for winning tapes and for the initial reels, so the base
 * enumerator never receives IDs 14 or 15 through these two paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    class Slot113IconEnumerator : DefaultIconEnumerator
    {
        private readonly Random _random = new Random();

        public Slot113IconEnumerator(int reelCount, int lineCount)
            : base(reelCount, lineCount)
        {

        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // ToList makes a new list, so the caller's tapes are not changed, while
            // SetInitialReels edits the caller's lists in place.
            var iconsCollection = tapes.ToList();
            ReplaceWildIcons(reel, iconsCollection);
            base.SetWinTapes(reel, iconsCollection);
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            for (var i = 0; i < initialReels.Count; i++)
            {
                ReplaceWildIcons(i, initialReels[i]);
            }

            base.SetInitialReels(initialReels);
        }

        private void ReplaceWildIcons(int reel, List<int> icons)
        {
            for (var i = 0; i < icons.Count; i++)
            {
                if (icons[i] == Slot113Helper.RANDOM_WILD_ICON_ID || icons[i] == Slot113Helper.RANDOM_WILD_REEL_ICON_ID)
                {
                    // Each wild icon gets its own draw between ORDINARY_ICON_START_ID and
                    // ORDINARY_ICON_END_ID; for example, a reel of 14, 7, 15 becomes two random
                    // ordinary IDs with 7 kept in the middle.
                    icons[i] = _random.Next(Slot113Helper.ORDINARY_ICON_START_ID, Slot113Helper.ORDINARY_ICON_END_ID);
                }
            }
        }
    }
}
