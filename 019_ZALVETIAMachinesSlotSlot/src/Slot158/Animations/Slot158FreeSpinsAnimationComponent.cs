/*
 * Slot158 free-spin stop animation that stops every reel engine in parallel with anticipation.
 * Each engine uses a sequential stop action that also drives the injected landing animators.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.Config;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ReelsEngine.BaseGame.GameStateMachine.States;
using static ZALVETIA.Machines.Slot.Components.LandingAnimator.BaseLandingAnimator;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot158.Animations
{
    internal class Slot158FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators) : MultiEngineFreeSpinAnimationComponent()
	{
        private readonly ILandingAnimator[] _landingAnimators = landingAnimators;

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, ReelsEngine.IReelSoundModel soundModel)
        {
            // The landing animators are handed to ProcessResponse with the Stop state before the
            // stop actions that use them are built.
            ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            // Engine index i selects the matching engine, sub view reels, game config,
            // anticipation config and anticipator activator. All engines share one landing
            // animator array and the regular sound model.
            return MultiEngineUtils.CreateActicipationAllEnginesParallelAction(_reelEngines, _gameConfigs,
                i =>
                new SequentialAnticipatedSlotStopActionWithLandingAnimation(i,
                    _reelEngines[i], _responseHolder.SubViewReels[i],
                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]), _gameConfigs[i].AnticipationConfig,
                    GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator[i], _landingAnimators));
        }
    }
}
