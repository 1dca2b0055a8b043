using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Animations
{
    /// <summary>
    /// A regular spin of every engine (the framework's multi-engine regular spin) whose engines stop in turn, each reel
    /// waiting for its icons' landing, anticipating only where the machine asks, as its scatter spin does.
    /// </summary>
    internal class Slot174RegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        protected readonly ILandingAnimator[] _landingAnimators;
        protected readonly bool _isUseAnticipation;

        public Slot174RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators, bool isUseAnticipation = false)
        {
            _landingAnimators = landingAnimators;
            _isUseAnticipation = isUseAnticipation;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, CreateSingleEngineStopAction);
        }

        /// <summary>The stop of one engine.</summary>
        protected virtual AbstractIntervalAction CreateSingleEngineStopAction(int engineIndex)
        {
            return new SequentialAnticipatedSlotStopActionWithLandingAnimation(engineIndex,
                _reelEngines[engineIndex],
                _responseHolder.SubViewReels[engineIndex],
                MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[engineIndex]),
                _gameConfigs[engineIndex].AnticipationConfig,
                GetRegularSoundModel(),
                MachineEnvironment.AnticipatorActivator[engineIndex],
                _landingAnimators,
                _isUseAnticipation);
        }
    }
}
