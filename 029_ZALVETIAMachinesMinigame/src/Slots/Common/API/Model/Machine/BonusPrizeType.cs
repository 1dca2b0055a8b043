namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The kind of a bonus game's prize as the server names it in the prize messages of a bonus
    /// level response (the mini games compare it to the names their server uses).
    /// </summary>
    public enum BonusPrizeType
    {
        Coins,
        CoinRef,
        Jackpot,
        JackpotRef,
        Pick,
        PicksRef,
        Points,
        Multiplier,
        Money,
        Progressive,
        BONUS_FREE_SPINS,
        EXTRA_FREE_SPIN,
        KEY_FOR_FREE_SPIN,
        JACKPOT,
        TICKETS
    }
}
