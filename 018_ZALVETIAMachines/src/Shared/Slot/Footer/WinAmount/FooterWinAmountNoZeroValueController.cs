using Slots.Common;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Shared.Slot.Footer.WinAmount
{
    /// <summary>
    /// The footer's win amount that shows no zero: with nothing won the footer's win text shows the given text (the
    /// machines' modules hand in their "good luck" line).
    /// </summary>
    public class FooterWinAmountNoZeroValueController : FooterWinAmountController
    {
        private readonly string _noValueText;

        public FooterWinAmountNoZeroValueController(FooterComponent footerComponent, IEventAggregator eventAggregator, string noValueText)
            : base(footerComponent, eventAggregator)
        {
            _noValueText = noValueText;
        }

        protected override void ShowAmount(long winAmount)
        {
            base.ShowAmount(winAmount);
            var winText = Footer?.SlotFooter?.WinText;
            if (winAmount == 0 && winText != null)
            {
                winText.TextRenderer.Text = _noValueText;
            }
        }
    }
}
