/*
 * Replaces the scatter flow's scatter-line animation and its stop animation. The scatter-line step
 * is an empty action of zero length. The stop action is built on the first reel engine and lands
 * each reel on the response provider's current view reels. Landing animator delays are added per
 * reel only while fast spin is off. The fast-spin condition is checked both before the response is
 * processed and when each reel delay is attached.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Components
{
	internal class Slot455MultiEngineScatterAnimationComponent : MultiEngineScatterAnimationComponent
	{
		private readonly IMultiReelEngine _multiReelEngine;
		private readonly IReelSoundModel _soundModel;
		private readonly IResponseProvider<SpinResponse> _responseProvider;
		private readonly IList<ILandingAnimator> _landingAnimators;
		private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

		public Slot455MultiEngineScatterAnimationComponent(IList<ILandingAnimator> landingAnimators, IResponseProvider<SpinResponse> responseProvider, IMultiReelEngine multiReelEngine, IReelSoundModel soundModel, ISlotFastSpinConditionProvider fastSpinConditionProvider) 
		{
			_landingAnimators = landingAnimators;
			_responseProvider = responseProvider;
			_multiReelEngine = multiReelEngine;
			_soundModel = soundModel;
			_fastSpinConditionProvider = fastSpinConditionProvider;
		}

		protected override AbstractIntervalAction BuildScatterLineAnimation(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
		{
			// A zero duration means no scatter line animation plays and no time is added.
			return new EmptyIntervalAction(0);
		}

		protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
		{
			// Landing animators must process the response before the stop action is built, so the delays and
			// landings they report match this result.
			// Under fast spin the animators keep their old state, which matches the
			// skipped delays below.
			if (!_fastSpinConditionProvider.IsFastSpinEnabled())
			{
				BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
			}

			SlotStopActionBuilder builder = new SlotStopActionBuilder(_multiReelEngine.ReelEngines.First(), _soundModel, BuildType.Detailed)
				.AddReelStopSound()
				.AddReelStopAction(delegate(SingleReelStopActionBuilder rb, int reelIndex)
				{
					// Example: if two animators report 0.1 and 0.25 for a reel, that reel is
					// delayed by 0.35 after it stops, unless fast spin is enabled, in which case
					// no delay is added.
					rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
					.AddDelayIf(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)), () => !_fastSpinConditionProvider.IsFastSpinEnabled());
				}, BuildType.Simple)
				.AddWaitSlotStop();
			
			return builder.Build();
		}
	}
}
