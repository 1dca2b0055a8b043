namespace ZALVETIA.Machines.Shared.Managers
{
    /// <summary>What changed the bet.</summary>
    public enum BetUpdateSource
    {
        Settings,
        FeatureLogic,
        AverageBetIndication
    }
}
