using Slots.Common;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The total-win footer of a portrait slot (its scene has the big buttons).</summary>
    public class PortraitFooter : FooterWithTotalWinWithoutLines
    {
        public PortraitFooter(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }
    }
}
