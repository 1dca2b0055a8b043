using System;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    /// <summary>
    /// Shows the end amount at once, with no counting between.
    /// </summary>
    public class InstantJackpotCountingAnimation : IJackpotCountingAnimation
    {
        public void Start(long from, long to, Action<long> onValue)
        {
            onValue(to);
        }
    }
}
