/*
 * Total-win animation that is skipped on every respin after the first, and that drops its handler
 * for the before-stop-free-spins event.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Footer
{
	internal class Slot414TotalWinAnimationComponentNew : TotalWinAnimationComponentNew
	{
		private readonly ICondition _isReSpin;

		private readonly ICondition _isFirstReSpin;

		public Slot414TotalWinAnimationComponentNew(
			IFooterWithTotalWin footer,
			IFooterFreeSpinsTotalWinController totalWinController,
			IFaceliftFeatureChecker faceliftFeatureChecker,
			IConditionProvider conditionProvider)
			: base(footer, totalWinController, faceliftFeatureChecker)
		{
			_isReSpin = conditionProvider.GetCondition<ICondition>("IsReSpinsFunc");
			_isFirstReSpin = conditionProvider.GetCondition<ICondition>("IsReSpinsStartFunc");
		}

		public override void Initialize()
		{
			base.Initialize();
			// Runs after base initialization, so any subscription of this handler made there is
			// removed.
			_slotState.BeforeStopFreeSpins -= SlotStateOnBeforeStopFreeSpins;
		}

		public override void Run(Awaiter<bool> awaiter)
		{
			// On the first respin both conditions hold and the animation runs. On later respins
			// only IsReSpinsFunc holds, so Run returns without using the awaiter.
			if (_isReSpin.IsSatisfied() && !_isFirstReSpin.IsSatisfied())
			{
				return;
			}

			base.Run(awaiter);
		}
	}
}
