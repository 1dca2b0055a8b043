using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Animations
{
    /// <summary>
    /// A scatter spin of every engine (the framework's scatter win) whose engines stop in turn, each reel waiting for its
    /// icons' landing, anticipating only where the machine asks (its callers pass it; one that does not anticipates).
    /// </summary>
    internal class Slot174ScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        protected readonly ILandingAnimator[] _landingAnimators;
        protected readonly bool _isUseAnticipation;

        public Slot174ScatterAnimationComponent(ILandingAnimator[] landingAnimators, bool isUseAnticipation = true)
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
