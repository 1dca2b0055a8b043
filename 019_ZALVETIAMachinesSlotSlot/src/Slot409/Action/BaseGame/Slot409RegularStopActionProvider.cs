/*
 * Builds the reel stop action for every engine as one parallel action. Each engine's part follows
 * the fast-spin flag. Fast spin plays the stop sound, stops each reel on its sub view and waits
 * for the slot to stop. The normal path first shows the precog action, then for each reel starts
 * anticipation, waits AnticipatorAnimDelay if that reel has one, stops it, plays landing
 * animations and ends all anticipations. Outside autospins a fade of the stop sound is added at
 * the end.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.Precog;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.BaseGame
{
	public class Slot409RegularStopActionProvider : ISlotActionProvider
	{
		// private fields

		private const int AnticipatorAnimDelay = 2000;

		private readonly IMultiReelEngine _multiReelEngine;
		private readonly IReelSoundModel _soundModel;
		private readonly IMultiEngineResponseHolder _responseHolder;
		private readonly IAnticipationProvider _anticipationProvider;
		private readonly IStageHolder _stageHolder;
		private readonly IList<ILandingAnimator> _landingAnimators;
		private readonly Slot409PrecogController _precogController;
		private readonly FastSpinDataProvider _fastSpinDataProvider;
		private readonly ISlotStateProvider _stateProvider;

		// constructors

		public Slot409RegularStopActionProvider(IMultiReelEngine multiReelEngine, IReelSoundModel soundModel,
			IMultiEngineResponseHolder responseHolder, IAnticipationProvider anticipationProvider,
			IStageHolder stageHolder, IList<ILandingAnimator> landingAnimators, Slot409PrecogController precogController,
			FastSpinDataProvider fastSpinDataProvider, ISlotStateProvider stateProvider)
		{
			_multiReelEngine = multiReelEngine;
			_soundModel = soundModel;
			_responseHolder = responseHolder;
			_anticipationProvider = anticipationProvider;
			_stageHolder = stageHolder;
			_landingAnimators = landingAnimators;
			_precogController = precogController;
			_fastSpinDataProvider = fastSpinDataProvider;
			_stateProvider = stateProvider;
		}

		// public methods

		public AbstractIntervalAction GetAction()
		{
			// The engine index passed in picks both the engine and its row of SubViewReels, so
			// engines and response sub views must line up.
			return MultiEngineUtils.CreateAllEnginesParallelAction(_multiReelEngine.ReelEngines,
				i => GetSlotStopAction(i));
		}

		private AbstractIntervalAction GetSlotStopAction(int engineIndex)
		{
			// Precog, anticipation and landing animation are only in the normal branch, so none of
			// them run during fast spin.
			var builder = _fastSpinDataProvider.IsFastSpinFeatureEnabled
				? new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.Series)
					.AddReelStopSound()
					.AddReelStopAction((rb, reelIndex) =>
							rb.AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex]),
						BuildType.Matrix)
					.AddWaitSlotStop()
				: new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.Matrix)
					.AddCustom(_precogController.GetShowAction())
					.AddReelStopSound()
					.AddReelStopAction((rb, reelIndex) =>
							rb.AddStartAnticipation(_anticipationProvider, _stageHolder.CurrentStage.StageCancellationToken)
								.AddDelayIf(AnticipatorAnimDelay, () => _anticipationProvider.HasAnticipation(reelIndex))
								.AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
								.AddLandingAnimation(_landingAnimators, engineIndex, 1)
								.AddStopAllAnticipations(),
						BuildType.Matrix)
					.AddWaitSlotStop();

			// The fade goes after the slot-stop wait in either branch and is left out during
			// autospins.
			if (!_stateProvider.IsAutospins)
			{
				builder.AddFadeSlotStopSound();
			}

			return builder.Build();
		}
	}
}
