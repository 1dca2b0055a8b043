using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// A landing that plays only while it can still lead to a win: the icons landed so far (each reel counted up
    /// to its cap) and the most the reels still spinning can bring must reach the minimum that wins. Both are
    /// worked out from the reel count unless a machine gives its own.
    /// </summary>
    public class ConditionalLandingAnimator : BaseLandingAnimator
    {
        private int[] _maxIconsOnReels;

        public ConditionalLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
        {
        }

        /// <summary>The icons that win: more than half the reels.</summary>
        protected virtual int MinimumLandingIconsToWin => ReelCount / 2 + 1;

        /// <summary>The most icons each reel counts: one.</summary>
        protected virtual int[] CreateMaxIconsOnReels(int reelCount)
        {
            return Enumerable.Repeat(1, reelCount).ToArray();
        }

        protected override bool IsLandingOnReel(int reelIndex)
        {
            _maxIconsOnReels ??= CreateMaxIconsOnReels(ReelCount);
            if (reelIndex >= _maxIconsOnReels.Length || _maxIconsOnReels[reelIndex] == 0 || !base.IsLandingOnReel(reelIndex))
            {
                return false;
            }

            var landed = Enumerable.Range(0, reelIndex + 1).Sum(reel => Math.Min(CountLandingIcons(reel), _maxIconsOnReels[reel]));
            var toCome = _maxIconsOnReels.Skip(reelIndex + 1).Sum();
            return landed + toCome >= MinimumLandingIconsToWin;
        }
    }
}
