/*
 * Satisfied for a plain response: no scatter, no free spins, no respins and no available dance
 * board steps.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	public class Slot212StartPopupCondition : ConditionBase<SpinResponse>
	{
		public override bool IsSatisfied(SpinResponse context)
		{
			return !context.IsScatter
			       && context.FreeSpins.Count == 0
			       && context.ReSpinCount == 0
			       && !context.GetDanceBoardHasAvailableSteps();
		}
	}
}
