using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Counter
{
    /// <summary>
    /// The re-spins' counter of machine 367's family (Slot414's re-spins module registers it): the counter's nodes
    /// and states, invented in the form of the free spins' counter (no file gives this machine's).
    /// </summary>
    public class Slot367RespinCounterConfig : DefaultCustomReSpinsIndicatorConfig
    {
        public Slot367RespinCounterConfig()
        {
            CounterContainerId = "rs_counter";
            CounterTxtId = "txt_reSpins";
            CounterShowState = "show";
            CounterAnimState = "win";
            CounterResetState = "reset";
        }
    }
}
