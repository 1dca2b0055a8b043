using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    /// <summary>
    /// 115's start animation (its builder names its state): the slot's start animation played in
    /// that state of the "start_slot" nodes, then freed.
    /// </summary>
    internal class Slot115StartSlotAnimationComponent : StartSlotAnimationComponent
    {
        public Slot115StartSlotAnimationComponent(string animStateName)
            : base(animStateName)
        {
        }
    }
}
