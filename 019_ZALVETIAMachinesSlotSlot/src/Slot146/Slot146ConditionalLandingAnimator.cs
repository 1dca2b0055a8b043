/*
 * Adapts the shared conditional landing animator for this machine. Every constructor argument
 * passes straight to the base, and the class adds only a fixed per-reel table.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146ConditionalLandingAnimator : ConditionalLandingAnimator
    {
        public Slot146ConditionalLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            System.Func<System.Collections.Generic.List<System.Collections.Generic.List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds) :
            base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }

        /// <summary>
        /// Ignores reelCount and always returns the same five-entry array, with values alternating
        /// 1 and 0 across the positions, so its length is five whatever reel count is passed.
        /// </summary>
        protected override int[] CreateMaxIconsOnReels(int reelCount)
        {
            return new[] {1, 0, 1, 0, 1};
        }
    }
}
