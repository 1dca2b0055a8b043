/*
 * Scatter-spin stop for several engines. It processes the landing animators for the Stop state and
 * then joins one Slot213 stop action per engine through the series helper, with anticipation on.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
	internal class Slot213ScatterAnimationComponent : MultiEngineScatterAnimationComponent
	{
		private readonly ILandingAnimator[] _landingAnimators;

		public Slot213ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
		{
			_landingAnimators = landingAnimators;
		}

		protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
		{
			BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
			return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs,
				i => new Slot213SequentialAnticipatedSlotStopActionWithLandingAnimation(
					i,
					_reelEngines[i],
					_responseHolder.SubViewReels[i],
					MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
					_gameConfigs[i].AnticipationConfig,
					GetRegularSoundModel(),
					MachineEnvironment.AnticipatorActivator[i],
					_landingAnimators,
					true));
		}
	}
}
