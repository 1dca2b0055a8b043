using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    /// <summary>
    /// The free spins counter of the machine (its free spins module registers it), with the states its double free
    /// spins' processors set. Every id and state name here is invented (no file of the machine names them): the
    /// counter's as Slot455's module names its free spins counter's, the double free spins' after them.
    /// </summary>
    public class Slot451CustomFreeSpinsIndicatorConfig : DefaultCustomFreeSpinsIndicatorConfig
    {
        public Slot451CustomFreeSpinsIndicatorConfig()
        {
            CounterContainerId = "fs_counter";
            CounterTxtId = "txt_freeSpins";
            CounterAnimState = "win";
            CounterShowState = "show";
        }

        public string DoubleWinState { get; set; } = "win_double";

        public string DoubleDefaultState { get; set; } = "default_double";
    }
}
