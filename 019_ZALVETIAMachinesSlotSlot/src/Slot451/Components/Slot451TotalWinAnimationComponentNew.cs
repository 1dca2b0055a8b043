/*
 * Adjusts the footer's total-win animation. It does not run during respins or free spins, and when
 * free spins start the total-win text shows the free-spin count or a good-luck message.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Ext;
using Evtero.Utils;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Components
{
	internal class Slot451TotalWinAnimationComponentNew : TotalWinAnimationComponentNew
	{
		private readonly ICondition _isRespin;
		private readonly ICondition _isFreeSpins;

		public Slot451TotalWinAnimationComponentNew(IFooterWithTotalWin footer, IFooterFreeSpinsTotalWinController totalWinController, 
			IFaceliftFeatureChecker faceliftFeatureChecker, IConditionProvider conditionProvider) : base(footer, totalWinController, faceliftFeatureChecker)
		{
			_isRespin = conditionProvider.GetCondition<ICondition>("IsReSpins");
			_isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
		}

		protected override void OnStartGeneralFreeSpins(SpinResponse spinResponse)
		{
			if (spinResponse == null)
				return;

			// A count above zero is formatted by ToCommaSeparatedString. A count of zero or less
			// shows the good-luck text, and a null response leaves the footer unchanged.
			Footer.TotalWinText.TextRenderer.Text = spinResponse.FreeSpinsAmount > 0 ? spinResponse.FreeSpinsAmount.ToCommaSeparatedString() : "Good  Luck  !";
			Footer.SetActiveFreeSpinsTexts(true);
		}

		public override void Run(Awaiter<bool> awaiter)
		{
			// Returning without calling base.Run means nothing in this method touches the awaiter
			// in these modes.
			if (_isRespin.IsSatisfied() || _isFreeSpins.IsSatisfied())
				return;

			base.Run(awaiter);
		}
	}
}
