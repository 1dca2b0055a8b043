/*
 * Turns each bet and line button press into a pending request: the matching base handler is stored
 * rather than run, and a BetChangeRequestEvent is published. ChangeBet later settles it, running
 * the stored handler when the user confirms or dropping it otherwise.
 */
using System;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using Evtero.Ext;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    class Slot213SpinStopFooter : FooterWithTotalWinWithoutLines
    {
        /// <summary>
        /// Holds only the latest pending handler; a second press before ChangeBet replaces the
        /// first.
        /// </summary>
        private Action _action;

        public Slot213SpinStopFooter(bool autoSpinEnabled, IEventAggregator eventAggregator) : base(autoSpinEnabled, eventAggregator)
        {
        }

        public void ChangeBet(bool isUserActivate)
        {
            if (isUserActivate)
            {
                // Cleared after invoking so a repeated confirmation does nothing; a call with
                // nothing pending is also a no-op.
                _action?.Invoke();
                _action = null;
            }
            else
            {
                _action = null;
            }
        }

        protected override void OnUpgradeButtonClicked()
        {
            // Passing the base method as a delegate defers the bet change until ChangeBet(true).
            _action = base.OnUpgradeButtonClicked;
            SendChangeBetEvent();
        }

        protected override void OnIncreaseClicked()
        {
            _action = base.OnIncreaseClicked;
            SendChangeBetEvent();
        }

        protected override void OnDecreaseClicked()
        {
            _action = base.OnDecreaseClicked;
            SendChangeBetEvent();
        }

        protected override void OnBetDecreasedMaxPressed()
        {
            _action = base.OnBetDecreasedMaxPressed;
            SendChangeBetEvent();
        }

        protected override void OnBetIncreaseMaxPressed()
        {
            _action = base.OnBetIncreaseMaxPressed;
            SendChangeBetEvent();
        }

        protected override void OnMaxLinesClicked()
        {
            _action = base.OnMaxLinesClicked;
            SendChangeBetEvent();
        }

        private void SendChangeBetEvent()
        {
            _eventAggregator.SendMessage(new BetChangeRequestEvent("Default"));
        }
    }
}
