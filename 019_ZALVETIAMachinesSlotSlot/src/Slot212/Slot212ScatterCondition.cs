/*
 * Satisfied for a scatter response that grants free spins, has no respins and whose dance board
 * has no available steps.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	public class Slot212ScatterCondition : ConditionBase<SpinResponse>
	{
		public override bool IsSatisfied(SpinResponse context)
		{
			return context.IsScatter
			       && context.FreeSpins.Count > 0
			       && context.ReSpinCount == 0
			       && !context.GetDanceBoardHasAvailableSteps();
		}
	}
}
