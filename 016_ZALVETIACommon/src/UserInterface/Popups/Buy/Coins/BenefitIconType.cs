namespace ZALVETIA.Common.UserInterface.Popups.Buy.Coins
{
    /// <summary>
    /// The kinds of benefit a reward shows an icon for.
    /// </summary>
    public enum BenefitIconType
    {
        Chest,
        Bar,
        Tickets,
        ExtraPicks,
        ExtraKeys,
        ExtraWheels,
        BoostDuration,
        BoostMode,
        StatusPoints,
        StampCard,
        SkipMissionCard,
        Mgap,
        HyperPower,
        CraftingBox
    }
}
