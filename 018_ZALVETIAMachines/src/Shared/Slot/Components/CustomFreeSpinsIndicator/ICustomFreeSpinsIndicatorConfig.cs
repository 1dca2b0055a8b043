namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>
    /// Where a machine's own spins counter stands in its scene: the counter's container and text nodes, and the
    /// states its value's change and its hiding play.
    /// </summary>
    public interface ICustomFreeSpinsIndicatorConfig
    {
        string CounterContainerId { get; }

        string CounterTxtId { get; }

        string CounterAnimState { get; }

        string CounterHideState { get; }
    }
}
