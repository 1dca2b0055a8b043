/*
 * Satisfied when the current response has no free spins and either no previous response exists or
 * the previous one had free spins.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
	public class Slot212DisableSpinButtonCondition : ConditionBase<SpinResponse, SpinResponse>
	{
		public override bool IsSatisfied(SpinResponse current, SpinResponse previous)
		{
			var isFreeSpinAvailableOnCurrent = current.FreeSpins.Count > 0;
			if (previous is null)
			{
				return !isFreeSpinAvailableOnCurrent;
			}
			var hasFreeSpinsOnPrevious = previous.FreeSpins.Count > 0;
			return !isFreeSpinAvailableOnCurrent && hasFreeSpinsOnPrevious;
		}
	}
}
