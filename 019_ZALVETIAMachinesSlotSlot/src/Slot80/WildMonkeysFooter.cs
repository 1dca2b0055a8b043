/*
 * Spin-stop footer that exposes the slot footer's win text node as TotalWin.
 */
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Footer;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    internal class WildMonkeysFooter : SpinStopFooter
    {
        public WildMonkeysFooter(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }

        /// <summary>
        /// Reads SlotFooter on every access, so it returns the footer assigned at that moment.
        /// </summary>
        public BitmapTextNode TotalWin => SlotFooter.WinText;
    }
}
