using System;
using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot190
{
    /// <summary>
    /// Machine 190's scatters' landing (212's builder lands 190's scatter so): a scatter plays its
    /// landing while the scatters landed so far and those the reels still to stop can bring may still win (the
    /// conditional landing, one scatter a reel).
    /// </summary>
    internal class Slot190ScatterLandingAnimator : ConditionalLandingAnimator
    {
        public Slot190ScatterLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }
    }
}
