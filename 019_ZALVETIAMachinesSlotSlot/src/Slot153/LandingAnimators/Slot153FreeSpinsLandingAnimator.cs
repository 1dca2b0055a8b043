/*
 * Free-spins landing animator that plays only for an engine active in the current response's
 * progressive state, and only while the previous response had not reached the end of progress; it
 * adds no per-reel delay.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.LandingAnimators
{
	class Slot153FreeSpinsLandingAnimator: BaseLandingAnimator
	{
		private readonly Slot153ProgressiveStateHelper _progressiveStateHelper = new Slot153ProgressiveStateHelper();

		public Slot153FreeSpinsLandingAnimator(
			ReelEngine reelEngine,
			int engineIndex,
			int gameSubTypeId,
			Func<List<List<int>>> viewReelsGetter,
			bool playLandingAfterStopPressed,
			params int[] iconsIds) :
				base(
					reelEngine,
					engineIndex,
					gameSubTypeId,
					viewReelsGetter,
					playLandingAfterStopPressed,
					iconsIds)
		{}

		protected override bool IsLandingActive(SpinResponse current, SpinResponse previous, int engineIndex)
		{
			// For example, an active engine still gets no landing once the previous spin already
			// reached the end of progress.
			return _progressiveStateHelper.IsProgressiveEngineActive(current, engineIndex) && !_progressiveStateHelper.IsEndOfProgressReached(previous);
		}

        public override int GetDelayForReel(int engineIndex, int reelIndex)
        {
			return 0;
        }
    }
}
