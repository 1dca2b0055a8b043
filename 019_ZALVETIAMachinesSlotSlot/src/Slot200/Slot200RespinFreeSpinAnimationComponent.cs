/*
 * Builds the stop action for respin and free spin spins. It first passes the stop state to the
 * landing animators, then starts one stop action per reel engine, all in parallel. Each engine's
 * action uses that engine's own sub view reels, free spin config, anticipation config and
 * anticipator, along with the shared landing animators.
 */
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
	internal class Slot200RespinFreeSpinAnimationComponent : MultiEngineRespinFreeSpinAnimationComponent
	{
		protected readonly ILandingAnimator[] LandingAnimators;

		public Slot200RespinFreeSpinAnimationComponent(ILandingAnimator[] landingAnimators)
		{
			LandingAnimators = landingAnimators;
		}

		protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
		{
			// Runs once while the action is built, before any engine's stop action starts.
			BaseLandingAnimator.ProcessResponse(base.GameStateMachine.Stop, LandingAnimators);
			// Index i selects matching entries from every per-engine collection, so those
			// collections must hold at least one entry per reel engine.
			return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, (int i) => new SequentialAnticipatedSlotStopActionWithLandingAnimation(i, _reelEngines[i], _responseHolder.SubViewReels[i], _gameConfigs[i].FreeSpinConfig, _gameConfigs[i].AnticipationConfig, soundModel, MachineEnvironment.AnticipatorActivator[i], LandingAnimators));
		}
	}
}
