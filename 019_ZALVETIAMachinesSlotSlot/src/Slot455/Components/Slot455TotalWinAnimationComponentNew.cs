/*
 * Skips the total-win animation while the IsReSpins condition holds, and otherwise runs the base
 * animation.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.Footer;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Components
{
	internal class Slot455TotalWinAnimationComponentNew : TotalWinAnimationComponentNew
	{
		private readonly ICondition _isRespin;

		public Slot455TotalWinAnimationComponentNew(IFooterWithTotalWin footer, IFooterFreeSpinsTotalWinController totalWinController, IFaceliftFeatureChecker faceliftFeatureChecker, IConditionProvider conditionProvider) : base(footer, totalWinController, faceliftFeatureChecker)
		{
			// The condition is looked up once by name and is then checked again on every Run.
			_isRespin = conditionProvider.GetCondition<ICondition>("IsReSpins");
		}

		public override void Run(Awaiter<bool> awaiter)
		{
			if (_isRespin.IsSatisfied())
			{
				// Returns without calling base.Run, so the awaiter is never passed to the base
				// animation.
				return;
			}

			base.Run(awaiter);
		}
	}
}
