using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator
{
    /// <summary>Which reels of a view (given reel by reel) anticipate the given icons.</summary>
    public interface IAnticipatorCalculator
    {
        IList<IReelAnticipationResult> Calculate(List<List<int>> viewReels, IList<int> anticipatedIcons);
    }
}
