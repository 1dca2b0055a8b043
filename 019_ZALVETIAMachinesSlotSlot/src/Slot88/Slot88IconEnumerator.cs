/*
 * Wraps the default icon enumerator so that filler symbols never show transform or empty ids.
 * Every IIconEnumerator member is implemented explicitly. The setters pass straight to the base,
 * while GetNext and GetInitial adjust the base value. Because the class lists the interface again,
 * calls through an IIconEnumerator reference reach these versions.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
    public class Slot88IconEnumerator : DefaultIconEnumerator, IIconEnumerator
    {
        /// <summary>
        /// One generator per enumerator, shared by both replacement paths.
        /// </summary>
        private Random _random = new Random();
        
        public Slot88IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        {
        }
        
        void IIconEnumerator.SetInitialReels(List<List<int>> initialReels)
        {
            base.SetInitialReels(initialReels);
        }

        void IIconEnumerator.SetSpinedReels(List<List<int>> spinedReels)
        {
            base.SetSpinedReels(spinedReels);
        }

        /// <summary>
        /// Clamps ids above 16 to 16 first, so only a base value of exactly 13 is replaced;
        /// Random.Next excludes its upper bound, so the result is 6 to 12.
        /// </summary>
        int IIconEnumerator.GetNext(int reelIndex, uint entityEnumerationIndex)
        {
            int value = base.GetNext(reelIndex, entityEnumerationIndex);
            if (value > Slot88Constants.MAX_SIMPLE_ICON_ID)
            {
                value = Slot88Constants.MAX_SIMPLE_ICON_ID;
            }
            
            if (value == Slot88Constants.EMPTY_ICON_ID)
            {
                value = _random.Next(Slot88Constants.MIN_LOW_ICON_ID, Slot88Constants.EMPTY_ICON_ID);
            }

            return value;
        }

        /// <summary>
        /// Any id of 13 or above, transform ids included, becomes a random id from 6 to 12, so the
        /// initial grid holds no id of 13 or more.
        /// </summary>
        int IIconEnumerator.GetInitial(int reelIndex, uint entityEnumerationIndex)
        {
            var value = base.GetInitial(reelIndex, entityEnumerationIndex);
            if (value >= Slot88Constants.EMPTY_ICON_ID)
            {
                value = _random.Next(Slot88Constants.MIN_LOW_ICON_ID, Slot88Constants.EMPTY_ICON_ID);
            }
            
            return value;
        }

        void IIconEnumerator.SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            base.SetWinTapes(reel, tapes);
        }

        void IIconEnumerator.SetWinIndex(int reel, int line, int winIndex)
        {
            base.SetWinIndex(reel, line, winIndex);
        }

        void IIconEnumerator.SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            base.SetMappedWinIndex(reel, line, enumerationId);
        }
    }
}
