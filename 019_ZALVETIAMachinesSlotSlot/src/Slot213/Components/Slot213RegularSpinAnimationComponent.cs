/*
 * Processes the landing animators for the Stop state and then joins one Slot213 stop action per
 * engine through the series helper. Each engine gets its own view reels, anticipation config and
 * activator, and every engine has anticipation enabled.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
	/// <summary>
	/// Regular-spin counterpart of the bonus component; it passes the regular-spin config for
	/// each engine.
	/// </summary>
	internal class Slot213RegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
	{
		private readonly ILandingAnimator[] _landingAnimators;

		public Slot213RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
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
					_gameConfigs[i].RegularSpinConfig,
					_gameConfigs[i].AnticipationConfig,
					GetRegularSoundModel(),
					MachineEnvironment.AnticipatorActivator[i],
					_landingAnimators,
					true));
		}
	}
}
