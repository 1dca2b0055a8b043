namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The DYNAMIC_MAX_BETS feature of a start-game response: the bets reach higher than the
    /// machine's own maximum, which is kept.
    /// </summary>
    public class DynamicMaxBetInfo
    {
        public DynamicMaxBetInfo(bool higherMaxBet, long originalMaxBet)
        {
            HigherMaxBet = higherMaxBet;
            OriginalMaxBet = originalMaxBet;
        }

        public bool HigherMaxBet { get; }

        public long OriginalMaxBet { get; }
    }
}
