/*
 * Footer view that writes win amounts into the win text, choosing between the per-spin win and the
 * free-spins running total. The respin and free-spins-start conditions are looked up by name once,
 * at construction. SetWin consults them to decide which amount to show. The shared total-win
 * controller holds the running total: SetTotalWin stores into it, SetWin and ResetWin read it, and
 * ResetWin clears it outside free spins.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Scene.Resources;
using Slots.Common.SlotUi.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Footer
{
	public class Slot414FooterWithTotalWinWithoutLines : FooterWithFsModeConfiguration
	{
		private readonly ICondition _isFsStartCondition;

		private readonly ICondition _isReSpinsCondition;

		private readonly IFooterFreeSpinsTotalWinController _footerFreeSpinsTotalWinController;

		private readonly string _winBoxText;

		private readonly string _noWinBoxText;

		public override bool IsFreeSpinCounterEnabled => false;

		public Slot414FooterWithTotalWinWithoutLines(
			bool autoSpinEnabled,
			IEventAggregator eventAggregator,
			IFaceliftFeatureChecker faceliftFeatureChecker,
			IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
			IConditionProvider conditionProvider,
			string winBoxText,
			string noWinBoxText)
			: base(autoSpinEnabled, eventAggregator, faceliftFeatureChecker)
		{
			_footerFreeSpinsTotalWinController = footerFreeSpinsTotalWinController;
			_winBoxText = winBoxText;
			_noWinBoxText = noWinBoxText;
			_isReSpinsCondition = conditionProvider.GetCondition<ICondition>("IsReSpinsFunc");
			_isFsStartCondition = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStartFunc");
		}

		public override void SetWin(long win, long freeSpinsAmount = 0L)
		{
			// In plain free spins, when neither condition holds, the win argument is ignored. The
			// running total is shown instead, or the no-win text when that total is 0. This branch
			// does not call FixTextScale.
			if (IsFreeSpins && !_isFsStartCondition.IsSatisfied() && !_isReSpinsCondition.IsSatisfied())
			{
				base.SlotFooter.WinText.TextRenderer.Text = ((_footerFreeSpinsTotalWinController.CurrentTotalWin == 0L) ? _noWinBoxText : _footerFreeSpinsTotalWinController.CurrentTotalWin.ToCommaSeparatedString());
			}
			else
			{
				SetActiveFreeSpinsTexts(IsFreeSpins);
				base.SlotFooter.WinText.TextRenderer.Text = ((win == 0L) ? _noWinBoxText : win.ToCommaSeparatedString());
				base.SlotFooter.WinText.FixTextScale();
			}
		}

		public override void ResetWin()
		{
			if (base.SlotFooter?.WinText == null)
			{
				return;
			}
			// Outside free spins, the text returns to the win box text and the running total is
			// cleared. Inside free spins, a nonzero total is left on screen unchanged.
			if (!IsFreeSpins)
			{
				base.SlotFooter.WinText.TextRenderer.Text = _winBoxText;
				_footerFreeSpinsTotalWinController.ResetCurrentTotalWin();
			}
			else if (_footerFreeSpinsTotalWinController.CurrentTotalWin == 0L)
			{
				base.SlotFooter.WinText.TextRenderer.Text = _noWinBoxText;
			}
		}

		public override void SetFreeSpinMode(bool enable)
		{
			// Only records the mode flag; no text or counter changes happen here.
			_isInFreeSpin = enable;
		}

		public override void SetTotalWin(long win)
		{
			// When there is no win text, the controller's total is not updated either.
			if (base.SlotFooter?.WinText != null)
			{
				_footerFreeSpinsTotalWinController.CurrentTotalWin = win;
				base.SlotFooter.WinText.TextRenderer.Text = win.ToCommaSeparatedString();
				base.SlotFooter.WinText.FixTextScale();
			}
		}
	}
}
