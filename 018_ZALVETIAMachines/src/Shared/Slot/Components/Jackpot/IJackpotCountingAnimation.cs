using System;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    /// <summary>
    /// Counts a jackpot's shown amount from one value to another, handing each value it shows to the caller.
    /// </summary>
    public interface IJackpotCountingAnimation
    {
        void Start(long from, long to, Action<long> onValue);
    }
}
