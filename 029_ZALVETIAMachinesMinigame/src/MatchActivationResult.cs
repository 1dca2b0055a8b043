namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// The server's value for a pick in MiniGame86's garden: equal to BigWin it is a win, above it a boost, below it a
    /// loss (the numbers are invented).
    /// </summary>
    public enum MatchActivationResult
    {
        Lose,
        BigWin
    }
}
