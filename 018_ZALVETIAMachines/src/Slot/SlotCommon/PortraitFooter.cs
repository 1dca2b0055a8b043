using Slots.Common;
using Slots.Common.Scene.Resources;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The total-win footer of a portrait slot (its scene has the big buttons): its spin and stop buttons both do its
    /// click, a stop where a spin runs (or its win may be skipped), else a spin; it counts the free spins left unless a
    /// subclass turns that off (321's shows its own counter).
    /// </summary>
    public class PortraitFooter : FooterWithTotalWinWithoutLines
    {
        protected readonly IFaceliftFeatureChecker _faceliftFeatureChecker;
        protected readonly IPortraitFooterStrategy _footerStrategy;

        public PortraitFooter(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }

        /// <summary>The form 321's footer is made in: with the facelift's checker and its layout's strategy.</summary>
        public PortraitFooter(bool autoSpinEnabled, IEventAggregator eventAggregator,
            IFaceliftFeatureChecker faceliftFeatureChecker, IPortraitFooterStrategy footerStrategy)
            : base(autoSpinEnabled, eventAggregator)
        {
            _faceliftFeatureChecker = faceliftFeatureChecker;
            _footerStrategy = footerStrategy;
        }

        /// <summary>Whether the footer counts the free spins left.</summary>
        public virtual bool IsFreeSpinCounterEnabled => true;

        public override void SetFreeSpinsCounter(int freeSpinsLeft)
        {
            if (IsFreeSpinCounterEnabled)
                base.SetFreeSpinsCounter(freeSpinsLeft);
        }

        protected override void OnSpinClicked() => DoClick();

        protected override void OnStopClicked() => DoClick();

        /// <summary>The big button's click.</summary>
        protected virtual void DoClick()
        {
            if (_isSpin || _isSkip)
                base.OnStopClicked();
            else
                base.OnSpinClicked();
        }
    }
}
