namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    /// <summary>
    /// The kind of value a game feature changes.
    /// </summary>
    public enum GameFeatureType
    {
        Undefined,
        Bet,
        Line,
        Multiplier,

        /// <summary>
        /// Bet as 409's start-game answer names its bets
        /// </summary>
        TotalBet = Bet,
    }
}
