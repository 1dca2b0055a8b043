/*
 * Builds parametric landing animators for one engine or several, each made with a given minimum
 * that wins and caps per reel; the same minimum and the same caps array go to every engine's
 * animator.
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>Landings on an engine by a parametric animator: the minimum that wins and each reel's cap are given.</summary>
    public class ParametricLandingAnimationComponent<T> : BaseLandingAnimationComponent<T> where T : ParametricLandingAnimator
    {
        private readonly int _minimumLandingIconsToWin;
        private readonly int[] _maxIconsOnReels;

        public ParametricLandingAnimationComponent(int engineIndex, bool playLandingAfterStopPressed,
            int numberOfSymbols, int[] numberOfSymbolsInColumns, params int[] iconsIds)
            : base(engineIndex, playLandingAfterStopPressed, iconsIds)
        {
            // A null caps array is passed on as it is: the animator then counts one icon a reel.
            _minimumLandingIconsToWin = numberOfSymbols;
            _maxIconsOnReels = numberOfSymbolsInColumns;
        }

        public ParametricLandingAnimationComponent(IEnumerable<int> engineIndices, bool playLandingAfterStopPressed,
            int numberOfSymbols, int[] numberOfSymbolsInColumns, params int[] iconsIds)
            : base(engineIndices, playLandingAfterStopPressed, iconsIds)
        {
            _minimumLandingIconsToWin = numberOfSymbols;
            _maxIconsOnReels = numberOfSymbolsInColumns;
        }

        protected override object[] GetParameters(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, GameComponent soundsScene, IIconModel iconModel,
            bool playLandingAfterStopPressed, int[] iconsIds)
        {
            // The order must match T's constructor, as ParametricLandingAnimator's does: the
            // minimum and caps sit between the stop flag and the icons, while the sounds scene and
            // icon model are left out.
            return new object[]
            {
                reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed,
                _minimumLandingIconsToWin, _maxIconsOnReels, iconsIds
            };
        }
    }
}
