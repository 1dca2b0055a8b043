/*
 * Replaces the scatter-spin stop of the Slot142 base with a series over all engines, with landing
 * animations attached. The landing animators first process the Stop state's response. Each engine
 * then gets a sequential anticipated stop built from its reels, configs, regular sound model and
 * anticipator. Unlike the regular variant, it also passes a start-anticipation sound.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot163.Animations
{
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
    using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;
    using ZALVETIA.Machines.Slot.Actions.Stop;
    using Evtero.Actions.Interval;
    using Evtero.Ext;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Utils;

    internal class Slot163ScatterAnimationComponent : Slot142ScatterAnimationComponent
    {
        /// <summary>
        /// Whatever this field holds at the moment CreateSlotStopAction runs is passed as
        /// startAnticipationSound to every engine's stop action.
        /// </summary>
        protected ISoundPlayerWrapper _anticipationSound;

        public Slot163ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
            : base(landingAnimators)
        {
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, (i) => new SequentialAnticipatedSlotStopActionWithLandingAnimation(
                i,
                _reelEngines[i],
                _responseHolder.SubViewReels[i],
                _slotState.GetSpinConfig(_gameConfigs[i]),
                _gameConfigs[i].AnticipationConfig,
                GetRegularSoundModel(),
                MachineEnvironment.AnticipatorActivator[i],
                _landingAnimators,
                startAnticipationSound: _anticipationSound));
        }
    }
}
