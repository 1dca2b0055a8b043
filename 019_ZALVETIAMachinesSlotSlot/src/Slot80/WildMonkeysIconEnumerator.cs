/*
 * Icon enumerator that replaces each banana peel wild index with a random low icon index before
 * passing tapes or initial reels to the base enumerator. Win tapes are copied into a new list
 * first, so the caller's sequence is untouched. Initial reels are changed in place, so the
 * caller's lists keep the replacements.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;
using Slots.Common;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysIconEnumerator : DefaultIconEnumerator
    {
        private static readonly Random _rnd = new Random();
        private const int START_ICON_INDEX = 3;
        private const int END_ICON_INDEX = 11;
        
        public WildMonkeysIconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        {

        }

        private static int GetRandimLowIconIndex()
        {
            // Random.Next excludes the upper bound, so the result is always between 3 and 10.
            return _rnd.Next(START_ICON_INDEX, END_ICON_INDEX);
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            var tapesList = new List<int>(tapes);

            for (var i = 0; i < tapesList.Count; i++)
            {
                // Every position is checked, so several banana peel wilds on one tape each get
                // their own random index.
                CheckForIconsTransformed(tapesList, i);
            }

            base.SetWinTapes(reel, tapesList);
        }

        private static void CheckForIconsTransformed(IList<int> icons, int i)
        {
           if (WildMonkeysConstants.BANANA_PEEL_WILD_INDEX == icons[i])
            {
                icons[i] = GetRandimLowIconIndex();
            }            
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            foreach (var reel in initialReels)
                for (var i = 0; i < reel.Count; i++)
                {
                    CheckForIconsTransformed(reel, i);
                }
            
            base.SetInitialReels(initialReels);
        }
    }
}
