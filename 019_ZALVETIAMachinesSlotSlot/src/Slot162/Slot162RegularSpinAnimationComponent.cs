/*
 * Builds the stop sequence for regular spins across all reel engines, in the same way as the bonus
 * variant. The landing animators process the stop response first. Each engine index then gets a
 * sequential anticipated stop with landing animation, built from that engine's reels, configs,
 * sound model and anticipator.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using ZALVETIA.Machines.Slot.Actions.Stop;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.MultiEngine.Actions.NWays;
    using Evtero.Actions.Interval;
    using ReelsEngine.BaseGame.ReelNetAPI;

    internal class Slot162RegularSpinAnimationComponent : MultiEngineNWaysRegularSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot162RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // This runs before the series action is created, so the animators already hold the
            // current response.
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
