using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot221
{
    /// <summary>An icon enumerator that a nudge can feed: the icons a reel shows as it is nudged come from the tape the nudge sets.</summary>
    public interface IDynamicNudgingIconEnumerator : IIconEnumerator
    {
    }
}
