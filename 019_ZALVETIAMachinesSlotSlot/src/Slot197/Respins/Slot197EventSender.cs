/*
 * Turns game-state changes into respins Start and End messages on the event aggregator, using the
 * injected detector to judge the current and previous responses. Entering InitGame sends Start
 * when respins are active, leaving Stop sends Start on the first respin, and a finished scoops
 * animation checks both Start and End.
 */
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    class Slot197EventSender : ListenerSlotComponent, IListener<Slot197Events.ScoopsAnimationFinished>
    {
        private readonly IActivityReSpinDetector _respinDetector;

        public Slot197EventSender(IActivityReSpinDetector respinDetector)
        {
            _respinDetector = respinDetector;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.Entered += CheckOnStart;
            GameStateMachine.Stop.Exited += CheckRespins;
        }

        public override void Unsubscribe()
        {
            // The null check lets Unsubscribe run even when GameStateMachine is null, skipping
            // only the handler removal.
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.Exited -= CheckRespins;
                GameStateMachine.InitGame.Entered -= CheckOnStart;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// Virtual so a subclass can change what happens when Stop exits; here it only checks for
        /// the first respin.
        /// </summary>
        protected virtual void CheckRespins()
        {
            ConditionalSendRespinsStartEvent();
        }

        protected void ConditionalSendRespinsStartEvent()
        {
            if (_respinDetector.IsFirstReSpin(CurrentResponse, PreviousResponse))
            {
                MachineEnvironment.EventAggregator.SendMessage(new Start());
            }
        }

        protected void ConditionalSendRespinsEndEvent()
        {
            if (_respinDetector.IsLastReSpin(CurrentResponse, PreviousResponse))
            {
                MachineEnvironment.EventAggregator.SendMessage(new End());
            }
        }

        private void CheckOnStart()
        {
            // Uses IsActive on the current view reels rather than a first-respin test, so Start is
            // also sent when InitGame is entered while respins are already under way.
            if (_respinDetector.IsActive(CurrentResponse.ViewReels, CurrentResponse, PreviousResponse))
            {
                MachineEnvironment.EventAggregator.SendMessage(new Start());
            }
        }

        public void Handle(Slot197Events.ScoopsAnimationFinished message)
        {
            // Start is checked before End, so if the detector reports both for one response,
            // listeners receive Start first.
            ConditionalSendRespinsStartEvent();
            ConditionalSendRespinsEndEvent();
        }
    }
}
