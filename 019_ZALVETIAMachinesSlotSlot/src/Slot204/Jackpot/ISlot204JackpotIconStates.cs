using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot204.Jackpot
{
    /// <summary>The display state (0 to 2, by tier) of each of machine 204's jackpot icons, regular and giant.</summary>
    public interface ISlot204JackpotIconStates
    {
        IReadOnlyDictionary<int, int> JackpotIconStates { get; }
    }
}
