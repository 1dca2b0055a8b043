namespace ZALVETIA.Machines.Minigame
{
    /// <summary>How a mini game ended: what was won on which bet, whether it counts as a win, whether it can't be lost,
    /// and whether the finish screen's music loops.</summary>
    public class FinishResult
    {
        public readonly double totalWin;
        public readonly double initialBet;
        public readonly bool isWinning;
        public readonly bool neverLoose;
        public readonly bool isLooped;

        public FinishResult(double totalWin, double initialBet, bool isWinning, bool neverLoose = false, bool isLooped = true)
        {
            this.totalWin = totalWin;
            this.initialBet = initialBet;
            this.isWinning = isWinning;
            this.neverLoose = neverLoose;
            this.isLooped = isLooped;
        }
    }
}
