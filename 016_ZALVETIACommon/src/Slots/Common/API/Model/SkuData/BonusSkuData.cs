namespace Slots.Common.API.Model.SkuData
{
    /// <summary>
    /// The express bonus product: how long it lasts (milliseconds).
    /// </summary>
    public class ExpressBonusSkuData
    {
        public long Duration { get; set; }
    }

    /// <summary>
    /// The double coins gift product: how long it lasts (milliseconds).
    /// </summary>
    public class DoubleCoinsGiftSkuData
    {
        public long Duration { get; set; }
    }

    /// <summary>
    /// The xp multiplier product: the multiplier and how long it lasts (minutes).
    /// </summary>
    public class XpMultiplierSkuData
    {
        public int Multiplier { get; set; }

        public double DurationInMins { get; set; }
    }

    /// <summary>
    /// The mega bonus product: how long it lasts (milliseconds).
    /// </summary>
    public class MegaBonusSkuData
    {
        public long Duration { get; set; }
    }

    /// <summary>
    /// The boost reward product: how long the boost lasts (minutes).
    /// </summary>
    public class BoostRewardSkuData
    {
        public double Amount { get; set; }
    }
}
