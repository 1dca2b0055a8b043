using Evtero.Utils;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Footer
{
    /// <summary>
    /// Slot421's footer (its mini footer): its win box shows the win box's text as a spin starts and the no-win text
    /// after a spin that wins nothing; in free spins, past the spin that started them, the free spins' total win.
    /// </summary>
    public class Slot421Footer : SpinStopFooter
    {
        private readonly IFooterFreeSpinsTotalWinController _footerFreeSpinsTotalWinController;
        private readonly string _winBoxText;
        private readonly string _noWinBoxText;
        private readonly ICondition _isFreeSpinsStart;

        public Slot421Footer(bool autoSpinEnabled, IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
            IEventAggregator eventAggregator, IFaceliftFeatureChecker faceliftFeatureChecker, string winBoxText, string noWinBoxText,
            IConditionProvider conditionProvider, IStageHolder stageHolder)
            : base(autoSpinEnabled, eventAggregator)
        {
            _footerFreeSpinsTotalWinController = footerFreeSpinsTotalWinController;
            _winBoxText = winBoxText;
            _noWinBoxText = noWinBoxText;
            _isFreeSpinsStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
        }

        public override void ResetWin()
        {
            base.ResetWin();
            SetWinText(_winBoxText);
        }

        public override void SetWin(long win, double freeSpinsWin = 0)
        {
            base.SetWin(win, freeSpinsWin);
            var shown = IsFreeSpins && !_isFreeSpinsStart.IsSatisfied() ? _footerFreeSpinsTotalWinController.CurrentTotalWin : win;
            SetWinText(shown == 0 ? _noWinBoxText : shown.ToCommaSeparatedString());
        }

        private void SetWinText(string text)
        {
            if (SlotFooter?.WinText != null)
            {
                SlotFooter.WinText.TextRenderer.Text = text;
            }
        }
    }
}
