using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot455.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Footer
{
    /// <summary>
    /// The machine's own footer: the total win in free spins, the win box's text while
    /// nothing is won, as 455's footer of the same form shows them.
    /// </summary>
    public class Slot442DefaultFooterWithTotalWinWithoutLinesWithText : Slot455DefaultFooterWithTotalWinWithoutLinesWithText
    {
        public Slot442DefaultFooterWithTotalWinWithoutLinesWithText(bool autoSpinEnabled, IEventAggregator eventAggregator,
            IFaceliftFeatureChecker faceliftFeatureChecker, IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
            string winBoxText, string noWinBoxText)
            : base(autoSpinEnabled, eventAggregator, faceliftFeatureChecker, footerFreeSpinsTotalWinController, winBoxText, noWinBoxText)
        {
        }
    }

    /// <summary>
    /// Tells the footer what the game state machine does with a spin, but no win while the re-spins run: their win is
    /// told as they end (<see cref="Features.Respins.Slot442ReSpinEndFlowController"/>), as 455's sender does.
    /// </summary>
    public class Slot442FooterEventSenderComponent : Slot455FooterEventSenderComponent
    {
    }
}
