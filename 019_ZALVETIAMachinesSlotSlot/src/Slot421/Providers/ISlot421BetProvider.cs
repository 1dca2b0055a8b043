/*
 * Bet contract: read the current bet as a long, and subscribe to a change event that passes a
 * long.
 */
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public interface ISlot421BetProvider
    {
        long GetBetValue();

        event Action<long> OnBetChanged;
    }
}
