using ZALVETIA.Machines.Slot.Slot.Slot98;

namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    /// <summary>
    /// 115's stacks as its reels stop (its builder's single stacked animation): 98's, whose stacks play
    /// their multipliers (the one stacked animation any file holds).
    /// </summary>
    internal class Slot115StackedAnimationComponent : Slot98StackedAnimationComponent
    {
    }
}
