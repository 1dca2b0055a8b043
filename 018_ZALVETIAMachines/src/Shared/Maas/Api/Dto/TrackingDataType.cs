namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The client states a spin request may carry.
    /// </summary>
    public enum TrackingDataType
    {
        IsFastSpinEnabled,
        IsFastSpin,
        FastSpinEnabledState,
        isFastButtonOn,
        AutospinOn,
        Verbose
    }
}
