namespace Slots.Common.Network
{
    /// <summary>The server a machine's API calls belong to.</summary>
    public enum ServerType
    {
        Slot,
        Maas,
        Machine,
        Wms,
        SpinAndWin,
        AnalyticReporter,
        Slot442
    }
}
