/*
 * Builds the stop sequence for bonus spins across all reel engines, with landing animations
 * attached. CreateSlotStopAction first passes the stop state to the landing animators. It then
 * asks the engine collection for one series action. For each engine index, that action contains a
 * sequential anticipated stop built from the engine's reels, sub-view reels, spin config,
 * anticipation config, sound model and anticipator.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using ZALVETIA.Machines.Slot.Actions.Stop;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
    using ZALVETIA.Machines.Slot.MultiEngine.Actions.NWays;
    using Evtero.Actions.Interval;
    using ReelsEngine.BaseGame.ReelNetAPI;

    internal class Slot162BonusAnimationComponent : MultiEngineNWaysBonusAnimationComponent
    {
        /// <summary>
        /// The constructor supplies this array, and the same instance goes to ProcessResponse and
        /// to the stop action of every engine.
        /// </summary>
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot162BonusAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // The animators process the current stop response here, before any per-engine stop
            // action is constructed.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(
                _gameConfigs,
                (i) => new SequentialAnticipatedSlotStopActionWithLandingAnimation(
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
