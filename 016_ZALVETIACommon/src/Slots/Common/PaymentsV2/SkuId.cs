namespace Slots.Common.PaymentsV2
{
    /// <summary>
    /// The products rewards and offers give, by the ids the server gives them.
    /// </summary>
    public enum SkuId
    {
        Coins,
        XpMultiplier,
        BoostMeReward,
        ExpressBonus,
        MegaBonus,
        DoubleCoinsGift
    }

    /// <summary>
    /// The products sold or given in the games' own stores.
    /// </summary>
    public enum ProductType
    {
        ColumbusStrikeMegaBombs,
        ColumbusStrikeTimerDecrease
    }
}
