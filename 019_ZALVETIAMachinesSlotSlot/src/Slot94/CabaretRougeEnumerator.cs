/*
 * Symbol enumerator that replaces dancer icons on every reel except the last before win tapes are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class CabaretRougeEnumerator : SymbolEnumerator
    {
        public CabaretRougeEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels = null) 
               : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
        }

        /// <summary>
        /// Copies the tapes into a list so they can be edited; with ReelCount 5, reels 0 to 3 are
        /// changed and reel 4 passes through untouched.
        /// </summary>
        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            var icons = tapes.ToList();
            if (ReelCount != reel + 1)
            {
                ChangeIcons(reel, icons);
            }

            base.SetWinTapes(reel, icons);
        }

        /// <summary>
        /// Every icon equal to either dancer index is replaced by what the correction function
        /// returns for this reel.
        /// </summary>
        private void ChangeIcons(int reel, List<int> icons)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                if (
                    icons[i] == CabaretRougeConstants.FREE_SPINS_DANCER_INDEX ||
                    icons[i] == CabaretRougeConstants.ORDINARY_DANCER_INDEX)
                {
                    icons[i] = _correctFunction.Invoke(reel);
                }
            }
        }
    }
}
