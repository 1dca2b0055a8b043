/*
 * Replaces the regular-spin stop of the Slot142 base with a series over all engines. The landing
 * animators first process the Stop state's response. Each engine then gets a sequential
 * anticipated stop with landing animation, using the landing animators the base stores from the
 * constructor argument.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot163.Animations
{
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;
    using ZALVETIA.Machines.Slot.Actions.Stop;
    using Evtero.Actions.Interval;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;

    internal class Slot163RegularSpinAnimationComponent : Slot142RegularSpinAnimationComponent
    {
        public Slot163RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
            : base(landingAnimators)
        {
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // The processing step comes before the actions are constructed, and the same animator
            // array is passed to every engine's stop.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, (i) => new SequentialAnticipatedSlotStopActionWithLandingAnimation(
                i,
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
