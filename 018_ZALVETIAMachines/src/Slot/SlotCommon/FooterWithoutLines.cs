using Slots.Common;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The footer of slots that pay without lines: bet, win and the spin button, no line controls.</summary>
    public class FooterWithoutLines : SpinStopFooter
    {
        public FooterWithoutLines(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }
    }
}
