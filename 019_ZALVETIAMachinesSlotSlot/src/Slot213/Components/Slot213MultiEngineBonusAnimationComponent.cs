/*
 * Bonus-spin stop for several engines. After processing the landing animators for the Stop state,
 * it joins one Slot213 stop action per engine through the series helper. Each action uses that
 * engine's free spin config and anticipator activator, with anticipation on.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
	internal class Slot213MultiEngineBonusAnimationComponent : MultiEngineBonusAnimationComponent
	{
		private readonly ILandingAnimator[] _landingAnimators;

		public Slot213MultiEngineBonusAnimationComponent(ILandingAnimator[] landingAnimators)
		{
			_landingAnimators = landingAnimators;
		}

		protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
		{
			BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
			// Engines are combined with the series helper, unlike Slot212's free-spin component,
			// which uses the parallel one.
			return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs,
				i => new Slot213SequentialAnticipatedSlotStopActionWithLandingAnimation(
					i,
					_reelEngines[i],
					_responseHolder.SubViewReels[i],
					_gameConfigs[i].FreeSpinConfig,
					_gameConfigs[i].AnticipationConfig,
					GetRegularSoundModel(),
					MachineEnvironment.AnticipatorActivator[i],
					_landingAnimators,
					true));
		}
	}
}
