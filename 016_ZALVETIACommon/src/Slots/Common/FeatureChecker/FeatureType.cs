/*
 * Names the features the server can turn on per user; FeaturesChecker looks each up as "features:"
 * plus the member's name, so renaming a member changes its key and reads it as off until the
 * config uses the new name.
 */
namespace Slots.Common.FeatureChecker
{
    /// <summary>
    /// The features the server turns on per user; the features checker answers whether each is on.
    /// </summary>
    public enum FeatureType
    {
        ExtraPicks,
        ExtraKeys,
        MgapFirstStep,
        Lottery_NewLook,
        HalloweenLobbyButton,
        ChallengeCenterMegaBigButton,
        ChallengeCenterPowerballButton,
        ChallengeCenterQuestButton,
        BoardGameInfinity,
        BoardGameLornetra,
        BoardGameOctopus,
        BoardGameSetInStone,
        FourElementsInfinityFeaturedGame,
        OctopusTreasureFeaturedGame,
        LornetraFeaturedGame,
        SetInStoneFeatureType,
        /// <summary>
        /// Its key keeps this exact spelling: "features:ANR_DEBUGGER_ADDITIONAL_DATA".
        /// </summary>
        ANR_DEBUGGER_ADDITIONAL_DATA,
        DeeplinksTracking,
        FastSpin,
        Slot426,
        Slot424FastSpin,
        WminRacingImi1281,
        MegaWaysProgressImi1291,
        Slot411FastSpin,
        Slot390PaytableShortcutFeature,
        ShowBetButtonImi1282,
        Slot376BuyBonus,
        BonusBuy2133
    }
}
