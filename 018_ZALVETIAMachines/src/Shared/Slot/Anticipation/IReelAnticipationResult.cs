using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>A reel that anticipates in this spin, and the icons it anticipates.</summary>
    public interface IReelAnticipationResult
    {
        int ReelIndex { get; }

        IList<int> AnticipatedIcons { get; }
    }
}
