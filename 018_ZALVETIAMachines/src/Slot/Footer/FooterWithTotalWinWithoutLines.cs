using System;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>A footer with no line controls whose win shows the free spins' total while they run.</summary>
    public class FooterWithTotalWinWithoutLines : SpinStopFooter
    {
        public FooterWithTotalWinWithoutLines(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }

        public FooterWithTotalWinWithoutLines(Func<bool> isAutoSpinEnabled, IEventAggregator eventAggregator)
            : base(isAutoSpinEnabled, eventAggregator)
        {
        }

        public override void SetWin(long win, double freeSpinsWin = 0)
        {
            base.SetWin(IsFreeSpins && freeSpinsWin > 0 ? (long)freeSpinsWin : win, freeSpinsWin);
        }
    }
}
