using System;
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>A conditional landing whose minimum to win and caps per reel (one a reel when none are given) are given.</summary>
    public class ParametricLandingAnimator : ConditionalLandingAnimator
    {
        private readonly int _minimumLandingIconsToWin;
        private readonly int[] _maxIconsOnReels;

        public ParametricLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, int minimumLandingIconsToWin,
            int[] maxIconsOnReels, params int[] iconsIds)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
            _minimumLandingIconsToWin = minimumLandingIconsToWin;
            _maxIconsOnReels = maxIconsOnReels;
        }

        protected override int MinimumLandingIconsToWin => _minimumLandingIconsToWin;

        /// <summary>The caps given, else one a reel.</summary>
        protected override int[] CreateMaxIconsOnReels(int reelCount)
        {
            return _maxIconsOnReels ?? base.CreateMaxIconsOnReels(reelCount);
        }
    }
}
