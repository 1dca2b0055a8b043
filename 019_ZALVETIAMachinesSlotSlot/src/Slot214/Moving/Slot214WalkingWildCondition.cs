using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Moving
{
    /// <summary>
    /// Machine 214's walking wilds are on: the spin's answer holds sticky cells (its walking characters), as its walking
    /// wild component reads them.
    /// </summary>
    public class Slot214WalkingWildCondition : ConditionBase<SpinResponse, SpinResponse>, IResponseCondition<SpinResponse>
    {
        public override bool IsSatisfied(SpinResponse current, SpinResponse previous)
        {
            return current?.StickyIndexes != null && current.StickyIndexes.Count != 0;
        }
    }
}
