/*
 * Free-spin animation component that builds the Slot205 stop action with landing animators and can
 * lengthen the next stop once. A LongSpinRequested event reaches it through the machine event
 * aggregator between Subscribe and Unsubscribe, and it sets a flag. The next CreateSlotStopAction
 * passes that flag into the stop action and clears it, so one request affects only one stop. The
 * spin config and sound model come from the caller.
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
    class Slot205FreeSpinAnimationComponent : FreeSpinAnimationComponent,
        IListener<Slot205Events.LongSpinRequested>
        
    {
        private readonly IList<ILandingAnimator> _landingAnimators;
        
        private bool _isNeedToDelay;
        
        public Slot205FreeSpinAnimationComponent(IList<ILandingAnimator> landingAnimators)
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

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Landing animators are moved to the Stop state before the stop action that receives
            // them is built.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            var action =  new Slot205SlotStopActionWithManyScatters(
                MachineEnvironment.ReelEngine,
                response.ViewReels,
                spinConfig,
                soundModel,
                MachineEnvironment.GameConfig.AnticipationConfig,
                MachineEnvironment.AnticipatorActivator.FirstOrDefault(),
                _landingAnimators,
                1,
                _isNeedToDelay);

            // Cleared after use, so later stops run without the extra delay until another request
            // arrives.
            _isNeedToDelay = false;

            return action;
        }

        public void Handle(Slot205Events.LongSpinRequested message)
        {
            _isNeedToDelay = true;
        }
    }
}
