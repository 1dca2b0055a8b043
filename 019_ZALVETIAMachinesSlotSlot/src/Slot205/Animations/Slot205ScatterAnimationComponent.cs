/*
 * Scatter animation component whose stop action is the same Slot205 multi-scatter stop, built from
 * the regular spin config and sound model. Like the spin components, it stores a long-spin request
 * from the event aggregator and hands it to the next stop action only.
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
    class Slot205ScatterAnimationComponent : ScatterAnimationComponent, 
        IListener<Slot205Events.LongSpinRequested>
    {
        private readonly IList<ILandingAnimator> _landingAnimators;

        /// <summary>
        /// Holds a pending LongSpinRequested until the next stop action is created, so several
        /// requests before one stop still add a single delay.
        /// </summary>
        private bool _isNeedToDelay;

        public Slot205ScatterAnimationComponent(IList<ILandingAnimator> landingAnimators)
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
            // Runs before construction so the animators are already in the Stop state when the
            // action receives them.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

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

            // Reset here, so a stop without a new request gets no extra delay.
            _isNeedToDelay = false;

            return action;
        }

        public void Handle(Slot205Events.LongSpinRequested message)
        {
            _isNeedToDelay = true;
        }
    }
}
