namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>
    /// A free spins counter's scene ids and state names as a machine's module sets them; the hide state is "hide"
    /// unless set, as the machines' own counter configs name it.
    /// </summary>
    public class DefaultCustomFreeSpinsIndicatorConfig : ICustomFreeSpinsIndicatorConfig
    {
        public string CounterContainerId { get; set; }

        public string CounterTxtId { get; set; }

        public string CounterAnimState { get; set; }

        public string CounterShowState { get; set; }

        public string CounterHideState { get; set; } = "hide";
    }
}
