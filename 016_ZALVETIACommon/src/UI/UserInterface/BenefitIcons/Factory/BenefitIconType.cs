namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory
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
