using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Moving
{
    /// <summary>Machine 214's random wilds are on: the spin's answer places wilds (its wild positions).</summary>
    public class Slot214RandomWildCondition : ConditionBase<SpinResponse, SpinResponse>, IResponseCondition<SpinResponse>
    {
        public override bool IsSatisfied(SpinResponse current, SpinResponse previous)
        {
            return current?.WildPositions != null && current.WildPositions.Count != 0;
        }
    }
}
