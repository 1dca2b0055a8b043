using Evtero.Scene.V3;
using Slots.Common;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    /// <summary>
    /// The footer whose free spins' texts (the free spins' holder) show only while free spins run; its
    /// win text is where the free spins' total win is shown (IFooterWithTotalWin).
    /// </summary>
    public class Slot144Footer : SpinStopFooter, IFooterWithTotalWin
    {
        public Slot144Footer(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }

        public BitmapTextNode TotalWinText => SlotFooter?.WinText;

        public void SetActiveFreeSpinsTexts(bool active)
        {
            if (SlotFooter?.FreeSpinHolder != null)
            {
                SlotFooter.FreeSpinHolder.Visible = active;
            }
        }

        public override void SetFreeSpinMode(bool isFreeSpins)
        {
            base.SetFreeSpinMode(isFreeSpins);
            SetActiveFreeSpinsTexts(isFreeSpins);
        }
    }
}
