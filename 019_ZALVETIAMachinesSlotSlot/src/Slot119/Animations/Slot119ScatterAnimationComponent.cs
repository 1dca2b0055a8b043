using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.Animations
{
    /// <summary>
    /// The scatter spins of machine 119's slots of several reel engines: the engines stop one after another with their
    /// anticipation and their icons' landings (as its regular spins stop), then each engine shows its scatter win.
    /// </summary>
    public class Slot119ScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        protected readonly ILandingAnimator[] _landingAnimators;

        public Slot119ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, i =>
                new SequentialAnticipatedSlotStopActionWithLandingAnimation(i, _reelEngines[i], _responseHolder.SubViewReels[i],
                    _slotState.GetSpinConfig(_gameConfigs[i]), _gameConfigs[i].AnticipationConfig, GetRegularSoundModel(),
                    MachineEnvironment.AnticipatorActivator[i], _landingAnimators));
        }
    }
}
