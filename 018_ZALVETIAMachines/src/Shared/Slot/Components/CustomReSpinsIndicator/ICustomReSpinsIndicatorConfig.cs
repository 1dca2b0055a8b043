namespace ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator
{
    /// <summary>
    /// Where a machine's own re-spins counter stands in its scene: the counter's container and text nodes, and the
    /// states its showing, its value's change, its reset and its hiding play (as the free spins' counter config).
    /// </summary>
    public interface ICustomReSpinsIndicatorConfig
    {
        string CounterContainerId { get; }

        string CounterTxtId { get; }

        string CounterShowState { get; }

        string CounterAnimState { get; }

        string CounterResetState { get; }

        string CounterHideState { get; }
    }
}
