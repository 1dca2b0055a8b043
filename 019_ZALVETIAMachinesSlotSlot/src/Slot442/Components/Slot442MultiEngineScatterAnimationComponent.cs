/*
 * Scatter animation component that plays no scatter line animation and drives reel stops from the
 * current spin response. Its stop action first lets the landing animators process the current and
 * previous responses. It then stops each reel on its view reel and adds landing delays unless fast
 * spin is on.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Components;

internal class Slot442MultiEngineScatterAnimationComponent : MultiEngineScatterAnimationComponent
{
	private readonly IMultiReelEngine _multiReelEngine;
	private readonly IReelSoundModel _soundModel;
	private readonly IResponseProvider<SpinResponse> _responseProvider;
	private readonly IList<ILandingAnimator> _landingAnimators;
	private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

	public Slot442MultiEngineScatterAnimationComponent(IList<ILandingAnimator> landingAnimators,
		IResponseProvider<SpinResponse> responseProvider, IMultiReelEngine multiReelEngine, IReelSoundModel soundModel, ISlotFastSpinConditionProvider fastSpinConditionProvider)
	{
		_landingAnimators = landingAnimators;
		_responseProvider = responseProvider;
		_multiReelEngine = multiReelEngine;
		_soundModel = soundModel;
		_fastSpinConditionProvider = fastSpinConditionProvider;
	}

	/// <summary>
	/// A zero-length empty action, so no scatter line animation is shown.
	/// </summary>
	protected override AbstractIntervalAction BuildScatterLineAnimation(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
	{
		return new EmptyIntervalAction(0f);
	}

	protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
	{
		// Builds on the first reel engine only.
		var slotStopBuilder =
			new SlotStopActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel, BuildType.Queue)
				.AddReelStopSound()
				.AddReelStopAction((rb, reelIndex) =>
				{
					// The delay is the sum over all landing animators for engine index 0. For
					// example, animators returning 0.2 and 0.3 for a reel give 0.5. The delay is
					// left out when fast spin is enabled.
					rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
						.AddDelayIf(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)),
							() => !_fastSpinConditionProvider.IsFastSpinEnabled());
				}, BuildType.Async)
				.AddWaitSlotStop();

		// Landing processing comes ahead of the stop sequence in the series and is skipped when
		// fast spin is on.
		return new SeriesAction(
			new FuncIntervalAction(() =>
			{
				if (!_fastSpinConditionProvider.IsFastSpinEnabled())
					BaseLandingAnimator.ProcessResponse(_responseProvider.Current,
						_responseProvider.Previous, _landingAnimators);
			}, true),
			slotStopBuilder.Build());
	}
}
