/*
 * Replaces the scatter spin's stop so that every engine stops in an anticipated series, with each
 * reel waiting for its icons' landing animations. The landing animators are first processed
 * against the Stop state, then handed to each engine's stop action.
 */
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot142.Animations
{
    /// <summary>
    /// A scatter spin of every engine (the framework's scatter win) whose engines stop as the regular spin's do, each reel waiting for its icons' landing.
    /// </summary>
    internal class Slot142ScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        /// <summary>
        /// The same array goes into every engine's stop action, so all engines share these
        /// animators.
        /// </summary>
        protected readonly ILandingAnimator[] _landingAnimators;

        public Slot142ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // This call runs before the series is created, so the animators are prepared before
            // any engine's stop is built.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            // For each engine index i, the factory pairs that engine with its own sub-view reels,
            // game config, anticipation config and anticipator.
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
