/*
 * Enumerates reel icons as the default enumerator does, but rewrites the fake icon id to a random
 * ordinary id. It does this both for the initial reels and for every icon fetched during spinning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146IconEnumerator : DefaultIconEnumerator
    {
        /// <summary>
        /// A single instance created per enumerator, so successive replacements come from one
        /// random sequence.
        /// </summary>
        readonly Random _rnd = new Random();
        public Slot146IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        {
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            for (var i = 0; i < initialReels.Count; i++)
            {
                // Replaces each reel's list inside the caller's outer list before the base stores
                // it, so the caller sees the corrected ids too.
                initialReels[i] = initialReels[i].Select(CorrectIconId).ToList();
            }
            base.SetInitialReels(initialReels);
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            return CorrectIconId(base.GetNext(reelIndex, enumerationIndex));
        }

        private int CorrectIconId(int index)
        {
            if (index == Slot146Constants.FakeIconId)
            {
                // The upper bound of Random.Next is exclusive, so the replacement is an id from 3
                // to 12. Icon 14 never comes out of this enumerator.
                index = _rnd.Next(Slot146Constants.MinChangeIconId, 13);
            }
            return index;
        }
    }
}
