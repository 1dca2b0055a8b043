using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// A footer whose free spins' mode its subclass sets: the mode is what the subclass
    /// keeps in <see cref="_isInFreeSpin"/>, its win told with the free spins' amount as a whole number, its free spins'
    /// texts shown or hidden with the mode and the free spins' total shown in the win text.
    /// </summary>
    public abstract class FooterWithFsModeConfiguration : SpinStopFooter, IFooterWithTotalWin
    {
        protected readonly IFaceliftFeatureChecker _faceliftFeatureChecker;

        protected bool _isInFreeSpin;

        protected FooterWithFsModeConfiguration(bool autoSpinEnabled, IEventAggregator eventAggregator,
            IFaceliftFeatureChecker faceliftFeatureChecker)
            : base(autoSpinEnabled, eventAggregator)
        {
            _faceliftFeatureChecker = faceliftFeatureChecker;
        }

        /// <summary>Whether the footer counts the free spins left.</summary>
        public virtual bool IsFreeSpinCounterEnabled => true;

        /// <summary>The free spins' mode as the subclass set it.</summary>
        public new bool IsFreeSpins => _isInFreeSpin;

        public BitmapTextNode TotalWinText => SlotFooter?.WinText;

        public override void SetWin(long win, double freeSpinsWin = 0) => SetWin(win, (long)freeSpinsWin);

        public virtual void SetWin(long win, long freeSpinsAmount = 0L) => base.SetWin(win, freeSpinsAmount);

        /// <summary>Shows the free spins' total win.</summary>
        public virtual void SetTotalWin(long win) => base.SetWin(win, win);

        public override void SetFreeSpinMode(bool isFreeSpins)
        {
            _isInFreeSpin = isFreeSpins;
            base.SetFreeSpinMode(isFreeSpins);
        }

        public override void SetFreeSpinsCounter(int freeSpinsLeft)
        {
            if (IsFreeSpinCounterEnabled)
                base.SetFreeSpinsCounter(freeSpinsLeft);
        }

        public void SetActiveFreeSpinsTexts(bool active)
        {
            if (SlotFooter?.FreeSpinHolder != null)
                SlotFooter.FreeSpinHolder.Visible = active;
        }
    }
}
