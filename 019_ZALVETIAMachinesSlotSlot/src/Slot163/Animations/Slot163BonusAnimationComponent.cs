/*
 * Overrides how the bonus-mode slot stop action is built so that every reel engine stops with
 * anticipation and landing animations. It first runs the landing animators for the Stop state,
 * then asks MultiEngineUtils for one series action across all engines. The factory lambda receives
 * an engine index and builds that engine's stop from its reels, config and anticipator.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;
using ZALVETIA.Machines.Slot.Actions.Stop;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.Animations
{
    internal class Slot163BonusAnimationComponent : Slot142BonusAnimationComponent
    {
        public Slot163BonusAnimationComponent(ILandingAnimator[] landingAnimators) : base(landingAnimators)
        {
        }

        /// <summary>
        /// The spin config comes from the slot state for each engine's game config, and the sound
        /// model comes from GetRegularSoundModel.
        /// </summary>
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, i => new SequentialAnticipatedSlotStopActionWithLandingAnimation(
                i, _reelEngines[i], _responseHolder.SubViewReels[i], _slotState.GetSpinConfig(_gameConfigs[i]), _gameConfigs[i].AnticipationConfig,
                GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator[i], _landingAnimators, true));
        }
    }
}
