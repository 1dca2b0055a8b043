using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Counter
{
    /// <summary>
    /// The free spins' counter of machine 367's family (Slot414's free spins module registers it): the 4xx machines'
    /// counter nodes and states, invented as 451's (no file gives this machine's).
    /// </summary>
    public class Slot367FreeSpinsCounterConfig : DefaultCustomFreeSpinsIndicatorConfig
    {
        public Slot367FreeSpinsCounterConfig()
        {
            CounterContainerId = "fs_counter";
            CounterTxtId = "txt_freeSpins";
            CounterAnimState = "win";
            CounterShowState = "show";
        }
    }
}
