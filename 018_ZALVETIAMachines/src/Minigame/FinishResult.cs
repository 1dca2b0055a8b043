namespace ZALVETIA.Machines.Minigame
{
    /// <summary>How a mini game ended: what was won on which bet, whether it counts as a win, and whether it can't be lost.</summary>
    public class FinishResult
    {
        public readonly double totalWin;
        public readonly double initialBet;
        public readonly bool isWinning;
        public readonly bool neverLoose;

        public FinishResult(double totalWin, double initialBet, bool isWinning, bool neverLoose)
        {
            this.totalWin = totalWin;
            this.initialBet = initialBet;
            this.isWinning = isWinning;
            this.neverLoose = neverLoose;
        }
    }
}
