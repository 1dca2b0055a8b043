namespace Slots.Common.PaymentsV2
{
    /// <summary>
    /// The products that rewards and offers give.
    /// </summary>
    public enum SkuId
    {
        Coins,
        XpMultiplier,
        BoostMeReward,
        ExpressBonus,
        MegaBonus,
        DoubleCoinsGift,
        Cashback,
        Collectibles,
        ColumbusStrikeShot
    }

    /// <summary>
    /// The products sold or given in the games' own stores.
    /// </summary>
    public enum ProductType
    {
        ColumbusStrikeMegaBombs,
        ColumbusStrikeTimerDecrease,
        TtbSpins,
        TtbCoins
    }
}
