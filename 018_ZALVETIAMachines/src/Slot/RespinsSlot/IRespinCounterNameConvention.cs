namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The node ids and state names of a machine's respin counter panel.</summary>
    public interface IRespinCounterNameConvention
    {
        string PanelName { get; }

        string CounterTextName { get; }

        string PanelShowState { get; }

        string PanelHideState { get; }
    }
}
