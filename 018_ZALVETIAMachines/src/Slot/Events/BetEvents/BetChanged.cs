using ZALVETIA.Machines.Shared.Managers;

namespace ZALVETIA.Machines.Slot.Events.BetEvents
{
    /// <summary>The bet changed: the bet per line (Count), the total bet, what changed it, and whether it is a bet multiplier.</summary>
    public class BetChanged
    {
        public BetChanged(long count, long totalBet, bool isMultyplyBet = false)
            : this(count, totalBet, BetUpdateSource.FeatureLogic, isMultyplyBet)
        {
        }

        public BetChanged(long count, long totalBet, BetUpdateSource betUpdateSource, bool isMultyplyBet)
        {
            Count = count;
            TotalBet = totalBet;
            BetUpdateSource = betUpdateSource;
            IsMultyplyBet = isMultyplyBet;
        }

        public long Count { get; }

        public long TotalBet { get; }

        public BetUpdateSource BetUpdateSource { get; }

        public bool IsMultyplyBet { get; }
    }
}
