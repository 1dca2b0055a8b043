namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data
{
    /// <summary>
    /// Where a jackpot panel's item takes its amount from: the machine's own calculator (local, MAAS, the slot's data,
    /// statistics) or the social jackpots' data.
    /// </summary>
    // ReSharper disable InconsistentNaming
    public enum JackpotDataSource
    {
        Local,
        LocalStatistics,
        MAAS,
        SlotDataSource,
        SocialJackpot
    }
    // ReSharper restore InconsistentNaming
}
