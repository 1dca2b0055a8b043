using System;
using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot129
{
    /// <summary>
    /// Machine 129's scatters' landing (158's sevens land so): a scatter plays its landing while the scatters landed so
    /// far and those the reels still to stop can bring may still win (the conditional landing, one scatter a reel).
    /// </summary>
    internal class Slot129ScatterLandingAnimator : ConditionalLandingAnimator
    {
        public Slot129ScatterLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }
    }
}
