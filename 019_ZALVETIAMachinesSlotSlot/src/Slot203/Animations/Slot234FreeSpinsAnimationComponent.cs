/*
 * Builds the stop action for free spins across several reel engines. Before the action is created,
 * the landing animators process the response through GameStateMachine.Stop. Each engine index i
 * then gets its own sequential anticipated stop with landing animation, using that engine's sub
 * view reels, free-spin and anticipation configs, and anticipator. The per-engine actions are
 * combined into one parallel action.
 */
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Scale;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot203.Animations
{
    internal class Slot234FreeSpinsAnimationComponent : MultiEngineScaleFreeSpinAnimationComponent
    {
        /// <summary>
        /// One array is shared by the response processing and every engine's stop action.
        /// </summary>
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot234FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ReelsEngine.BaseGame.Config.ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Runs before any stop action exists, so the animators already hold this response when
            // the reels start stopping.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return MultiEngineUtils.CreateActicipationAllEnginesParallelAction(_reelEngines, _gameConfigs, (i => new SequentialAnticipatedSlotStopActionWithLandingAnimation(i, _reelEngines[i], _responseHolder.SubViewReels[i],
            _gameConfigs[i].FreeSpinConfig, _gameConfigs[i].AnticipationConfig, soundModel, MachineEnvironment.AnticipatorActivator[i], _landingAnimators)));
        }
    }
}
