/*
 * Replaces the standard spin/stop footer with Slot213SpinStopFooter. The footer learns of
 * confirmed bet changes from BetChangeResponseEvent, and it shows wins only through
 * Slot213WinEvent, such as the one the jackpot component sends after its popup. The component
 * registers itself with the event aggregator when it subscribes and removes itself when it
 * unsubscribes.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213FooterComponent : FooterWithGameStateMachine<Slot213SpinStopFooter>,
        IListener<BetChangeResponseEvent>,
        IListener<Slot213WinEvent>
    {
        protected Slot213SpinStopFooter CustomFooter;

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public void Handle(BetChangeResponseEvent betChangeEvent)
        {
            CustomFooter.ChangeBet(betChangeEvent.UserChangedBet);
        }

        /// <summary>
        /// The empty override keeps generic Win messages from updating the footer, so only
        /// Slot213WinEvent sets the win display.
        /// </summary>
        public override void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.Win message)
        {
        }

        public void Handle(Slot213WinEvent message)
        {
            _footer.SetWin(message.WinAmount, (long)message.FreeSpinsAmount);
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            // CustomFooter is kept so bet responses can reach the concrete type. It must be
            // created here before any BetChangeResponseEvent arrives, or the handler dereferences
            // null.
            CustomFooter = PostConstructionFactory.Create(() =>
                    new Slot213SpinStopFooter(context.ResponseWrapper.AutoSpinEnabled, context.EventAggregator),
                footerScene);

            return CustomFooter;
        }
    }
}
