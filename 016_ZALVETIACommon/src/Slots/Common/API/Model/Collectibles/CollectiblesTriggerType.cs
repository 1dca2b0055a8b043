/*
 * Each of the sixteen members takes its default value by position, from Spin as 0 to
 * JuweledRushDualJuwels as 15, so adding or reordering members shifts later values.
 */
namespace Slots.Common.API.Model.Collectibles
{
    /// <summary>
    /// What gave the user a collectibles chest.
    /// </summary>
    public enum CollectiblesTriggerType
    {
        Spin,
        LevelUp,
        Purchase,
        Contest,
        TimedGift,
        DailyChallenge,
        Challenge,
        BrandNewQuests,
        SpecialEvent,
        Rush,
        RushFastPrize,
        Leprechaun,
        VideoAds,
        Multiplier,
        JuweledRushStacked,
        JuweledRushDualJuwels
    }
}
