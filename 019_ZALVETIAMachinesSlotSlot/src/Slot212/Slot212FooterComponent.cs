/*
 * Adjusts the footer's spin-button states around the dance-board conditions. Initialize looks up
 * two conditions by name, and the observable one flips the footer between idle-spin and busy-spin
 * whenever it changes. The reel Decelerate and Stop handlers check those same conditions first and
 * fall back to the base footer behaviour only when neither blocks it. Unsubscribe detaches the
 * handler, so Initialize must have run before it.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot144;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using ReelsEvents = ZALVETIA.Machines.Slot.Events.ReelsEvents;
using System.Diagnostics.CodeAnalysis;
using static ZALVETIA.Machines.Slot.Slot.Slot212.Slot212Constants;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    internal class Slot212FooterComponent : FooterWithGameStateMachine<Slot144Footer>
    {
        private IObservableCondition _eventsHandledCondition;
        private ICondition _disableSpinButtonCondition;

        /// <summary>
        /// The value is read live from the events-handled condition each time, and any assignment
        /// is dropped, so it is true exactly while the dance-board events are not yet handled.
        /// </summary>
        protected override bool SkipIdle { get => !_eventsHandledCondition.IsSatisfied(); set { } }

        public override void Initialize()
        {
            base.Initialize();

            _eventsHandledCondition = MachineEnvironment.ConditionProvider.GetCondition<IObservableCondition>(DanceBoardEventsHandledCondition);
            _disableSpinButtonCondition = MachineEnvironment.ConditionProvider.GetCondition<ICondition>(DisableSpinButtonCondition);

            _eventsHandledCondition.Changed += OnConditionChanged;
        }

        /// <summary>
        /// Raised with the condition's new value: true means the events are handled, so spinning is
        /// allowed again.
        /// </summary>
        private void OnConditionChanged(bool value)
        {
            if (value)
            {
                _footer.ToIdleSpin();
                return;
            }
            _footer.ToBusySpin();
        }

        /// <summary>
        /// While events are still pending, the footer shows busy-stop instead of whatever the base
        /// footer would show on deceleration.
        /// </summary>
        public override void Handle(ReelsEvents.Decelerate message)
        {
            if (SkipIdle)
            {
                _footer.ToBusyStop();
                return;
            }
            base.Handle(message);
        }

        /// <summary>
        /// Keeps the spin button busy after the reels stop for as long as the disable condition
        /// holds, skipping the base transition to idle.
        /// </summary>
        public override void Handle(ReelsEvents.Stop message)
        {
            if (_disableSpinButtonCondition.IsSatisfied())
            {
                _footer.ToBusySpin();
                return;
            }
            base.Handle(message);
        }

        public override void Unsubscribe()
        {
            _eventsHandledCondition.Changed -= OnConditionChanged;
            base.Unsubscribe();
        }
    }
}
