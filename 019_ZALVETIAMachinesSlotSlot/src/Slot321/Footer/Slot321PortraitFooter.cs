/*
 * Portrait footer for Slot321 that DisableFooterEvent locks and EnableFooterEvent unlocks. While
 * locked, spin clicks, max-lines clicks and ToIdleSpin are ignored, so the footer stays in its
 * busy spin state even if other code asks for idle. The free spin counter is always reported as
 * off.
 */
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot321.Footer.Events;
using Slots.Common;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Footer
{
    internal class Slot321PortraitFooter : PortraitFooter,
        IListener<DisableFooterEvent>, IListener<EnableFooterEvent>
    {
        /// <summary>
        /// Starts false, so the footer is usable until the first DisableFooterEvent arrives.
        /// </summary>
        private bool _footerDisabled;
        public override bool IsFreeSpinCounterEnabled { get { return false; } }

        public Slot321PortraitFooter(
            bool autoSpinEnabled,
            IEventAggregator eventAggregator, 
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IPortraitFooterStrategy footerStrategy) : base(autoSpinEnabled, eventAggregator, faceliftFeatureChecker, footerStrategy)
        {
        }

        protected override void DoClick()
        {
            if (_footerDisabled)
                return;

            base.DoClick();
        }

        protected override void OnMaxLinesClicked()
        {
            if (_footerDisabled)
                return;

            base.OnMaxLinesClicked();
        }

        /// <summary>
        /// Guarded so that no caller can bring back the idle state while the lock is set.
        /// </summary>
        public override void ToIdleSpin()
        {
            if (_footerDisabled)
                return;
            
            base.ToIdleSpin();
        }

        public override void SetFreeSpinMode(bool enable)
        {
            base.SetFreeSpinMode(enable);
            
            // Clears the footer indicator after the base mode switch, both on entering and on
            // leaving free spin mode.
            SlotFooter.Indicator_Empty();
        }

        public void Handle(DisableFooterEvent message)
        {
            _footerDisabled = true;
            ToBusySpin();
        }

        public void Handle(EnableFooterEvent message)
        {
            // The flag must be cleared before ToIdleSpin, because the override above returns early
            // while it is set.
            _footerDisabled = false;
            ToIdleSpin();
        }
    }
}
