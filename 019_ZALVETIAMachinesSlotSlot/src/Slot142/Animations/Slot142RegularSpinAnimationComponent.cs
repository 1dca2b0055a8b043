using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot142.Animations
{
    /// <summary>
    /// A regular spin of every engine (the framework's win lines) whose engines stop one after another, each reel waiting for its icons' landing (the animators the stop shares with the bonus, scatter and free spins' components).
    /// </summary>
    internal class Slot142RegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        protected readonly ILandingAnimator[] _landingAnimators;

        public Slot142RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, i => new SequentialAnticipatedSlotStopActionWithLandingAnimation(i,
                _reelEngines[i],
                _responseHolder.SubViewReels[i],
                _slotState.GetSpinConfig(_gameConfigs[i]),
                _gameConfigs[i].AnticipationConfig,
                GetRegularSoundModel(),
                MachineEnvironment.AnticipatorActivator[i],
                _landingAnimators));
        }
    }
}
