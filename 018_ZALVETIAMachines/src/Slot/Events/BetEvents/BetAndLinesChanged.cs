namespace ZALVETIA.Machines.Slot.Events.BetEvents
{
    /// <summary>The lines, the bet per line and the total bet, after either changed.</summary>
    public class BetAndLinesChanged
    {
        public BetAndLinesChanged(int linesCount, long bet, long totalBet)
        {
            LinesCount = linesCount;
            Bet = bet;
            TotalBet = totalBet;
        }

        public int LinesCount { get; }

        public long Bet { get; }

        public long TotalBet { get; }
    }
}
