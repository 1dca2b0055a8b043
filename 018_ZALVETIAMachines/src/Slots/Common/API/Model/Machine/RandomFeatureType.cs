namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The kinds of feature a random feature panel holds. Callers name one kind by several names: the mystery
    /// mini game (MysteryReveal, MysteryMinigame, MiniGame), the coins prize (Coins, CashPrize) and the free spins
    /// prize (FreeSpins, Freegames).
    /// </summary>
    public enum RandomFeatureType
    {
        MysteryReveal,
        Coins,
        Jackpot,
        FreeSpins,
        Bug,
        MysteryMinigame = MysteryReveal,
        MiniGame = MysteryReveal,
        CashPrize = Coins,
        Freegames = FreeSpins
    }
}
