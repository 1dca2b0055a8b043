namespace ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator
{
    /// <summary>
    /// A re-spins counter's scene ids and state names as a machine's module sets them; the hide state is "hide" unless
    /// set, as the free spins' counter's.
    /// </summary>
    public class DefaultCustomReSpinsIndicatorConfig : ICustomReSpinsIndicatorConfig
    {
        public string CounterContainerId { get; set; }

        public string CounterTxtId { get; set; }

        public string CounterShowState { get; set; }

        public string CounterAnimState { get; set; }

        public string CounterResetState { get; set; }

        public string CounterHideState { get; set; } = "hide";
    }
}
