using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Events.Jackpot
{
    /// <summary>The machine's jackpots were updated, with the bets that make them eligible.</summary>
    public class JackpotUpdateEvent
    {
        public JackpotUpdateEvent(IReadOnlyList<int> eligibilityBets)
        {
            EligibilityBets = eligibilityBets;
        }

        public IReadOnlyList<int> EligibilityBets { get; }
    }
}
