/*
 * Conditional landing animator that differs from its base only in the fixed per-reel array
 * returned by CreateMaxIconsOnReels.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot142.LandingAnimators
{
    internal class Slot142BonusLandingAnimator : ConditionalLandingAnimator
    {
        public Slot142BonusLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId, Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds) : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }

        /// <summary>
        /// Ignores reelCount and always returns five entries: 1 for reels 0, 2 and 4, and 0 for
        /// reels 1 and 3.
        /// </summary>
        protected override int[] CreateMaxIconsOnReels(int reelCount)
        {
            return new[] { 1, 0, 1, 0, 1 };
        }
    }
}
