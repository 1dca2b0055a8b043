/*
 * Builds the reel-stop action used during free spins so that landing animators run as the reels
 * stop. The action is a series over all reel engines. For each engine index, it builds a
 * sequential anticipated stop action bound to that engine's view reels, free-spin and anticipation
 * configs, anticipator activator and the shared landing animators.
 */
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213FreeSpinsAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot213FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, ReelsEngine.IReelSoundModel soundModel)
        {
            // The Stop state is passed to the landing animators before the stop actions are built,
            // so the animators are prepared when the actions use them.
            BaseLandingAnimator.ProcessResponse(base.GameStateMachine.Stop, _landingAnimators);
            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(
                _reelEngines,
                _gameConfigs,
                i => new Slot213SequentialAnticipatedSlotStopActionWithLandingAnimation(i,
                    _reelEngines[i], _responseHolder.SubViewReels[i],
                    _gameConfigs[i].FreeSpinConfig, _gameConfigs[i].AnticipationConfig, soundModel,
                    ((GameEnvironment)MachineEnvironment).AnticipatorActivator[i], _landingAnimators, true, null));
        }
    }
}
