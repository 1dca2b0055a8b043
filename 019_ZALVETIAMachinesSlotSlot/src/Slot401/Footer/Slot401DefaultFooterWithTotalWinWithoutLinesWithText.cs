using Slots.Common;
using Slots.Common.Scene.Resources;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot455.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot401.Footer
{
    /// <summary>
    /// Machine 401's footer, which 417's module names: the total win in free spins, the win box's text
    /// while nothing is won, as 455's footer of the same form shows them.
    /// </summary>
    public class Slot401DefaultFooterWithTotalWinWithoutLinesWithText : Slot455DefaultFooterWithTotalWinWithoutLinesWithText
    {
        public Slot401DefaultFooterWithTotalWinWithoutLinesWithText(bool autoSpinEnabled, IEventAggregator eventAggregator,
            IFaceliftFeatureChecker faceliftFeatureChecker, IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
            string winBoxText, string noWinBoxText)
            : base(autoSpinEnabled, eventAggregator, faceliftFeatureChecker, footerFreeSpinsTotalWinController, winBoxText, noWinBoxText)
        {
        }
    }
}
