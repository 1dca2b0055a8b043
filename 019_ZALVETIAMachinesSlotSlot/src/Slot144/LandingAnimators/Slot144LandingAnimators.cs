using System;
using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    /// <summary>Machine 144's scatters (1) land while they may still win: the conditional landing, one a reel.</summary>
    internal class Slot144ScatterLandingAnimator : ConditionalLandingAnimator
    {
        public Slot144ScatterLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }
    }

    /// <summary>Machine 144's bonus icons (0) land while they may still start its bonus: the conditional landing, one a reel.</summary>
    internal class Slot144BonusLandingAnimator : ConditionalLandingAnimator
    {
        public Slot144BonusLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }
    }

    /// <summary>Machine 144's wild (15, its tall wild) lands wherever it stops: every landing plays.</summary>
    internal class Slot144WildLandingAnimator : BaseLandingAnimator
    {
        public Slot144WildLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }
    }
}
