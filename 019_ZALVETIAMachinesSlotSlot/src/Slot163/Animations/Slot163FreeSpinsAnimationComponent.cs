/*
 * Overrides how the free-spins slot stop action is built so that all reel engines stop with
 * anticipation and landing animations. The landing animators are run for the Stop state before any
 * stop action is built. The result is one series action from MultiEngineUtils, whose factory gets
 * an engine index and builds that engine's stop. Each engine's stop uses that engine's
 * FreeSpinConfig, its AnticipationConfig and the sound model passed in by the caller.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;
using ZALVETIA.Machines.Slot.Actions.Stop;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.Animations
{
    internal class Slot163FreeSpinsAnimationComponent : Slot142FreeSpinsAnimationComponent
    {
        public Slot163FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators) : base(landingAnimators)
        {
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, i => new SequentialAnticipatedSlotStopActionWithLandingAnimation(
                i, _reelEngines[i], _responseHolder.SubViewReels[i], _gameConfigs[i].FreeSpinConfig,
                _gameConfigs[i].AnticipationConfig, soundModel, MachineEnvironment.AnticipatorActivator[i], _landingAnimators, true));
        }
    }
}
