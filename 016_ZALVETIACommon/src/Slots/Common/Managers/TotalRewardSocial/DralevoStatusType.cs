namespace Slots.Common.Managers.TotalRewardSocial
{
    /// <summary>
    /// The user's rewards-programme tier, as the rewards widget reports its status id.
    /// </summary>
    public enum DralevoStatusType
    {
        Bronze,
        Silver,
        Gold,
        Platinum,
        Diamond,
        RoyalDiamond,
        BlackDiamond
    }
}
