/*
 * Regular-spin counterpart of the free-spin component: it builds the Slot205 stop action from the
 * regular spin config and sound model and passes in the shared landing animators. A pending
 * long-spin request applies to exactly one stop. The request flag is set by LongSpinRequested,
 * which reaches this instance only between Subscribe and Unsubscribe.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot205.Animations
{
    class Slot205RegularSpinAnimationComponent : RegularSpinAnimationComponent,
        IListener<Slot205Events.LongSpinRequested>
        
    {
        private readonly IList<ILandingAnimator> _landingAnimators;

        /// <summary>
        /// One-shot flag: Handle sets it, and CreateSlotStopAction uses it and resets it.
        /// </summary>
        private bool _isNeedToDelay;
        
        public Slot205RegularSpinAnimationComponent(IList<ILandingAnimator> landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        public override void Subscribe()
        {
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            // The literal 1 is maxWinIconsOnReel. AnticipatorActivator.FirstOrDefault() gives null
            // when none is registered, and the single-reel action checks for null before starting
            // an anticipator.
            var action =  new Slot205SlotStopActionWithManyScatters(
                MachineEnvironment.ReelEngine,
                    response.ViewReels,
                    GetRegularSpinConfig(),
                    GetRegularSoundModel(),
                    MachineEnvironment.GameConfig.AnticipationConfig,
                    MachineEnvironment.AnticipatorActivator.FirstOrDefault(),
                    _landingAnimators,
                    1,
                _isNeedToDelay);

            _isNeedToDelay = false;

            return action;
        }

        public void Handle(Slot205Events.LongSpinRequested message)
        {
            _isNeedToDelay = true;
        }
    }
}
