using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot379.Features.FreeSpins
{
    /// <summary>
    /// The free spins indicator of the 379 family's scene (417 takes it): the counter's node, text and states that
    /// Slot379CustomFreeSpinsIndicatorController plays. The ids and state names are invented (no file gives them).
    /// </summary>
    public class Slot379IndicatorController : DefaultCustomFreeSpinsIndicatorConfig
    {
        public Slot379IndicatorController()
        {
            CounterContainerId = "fs_indicator";
            CounterTxtId = "fs_indicator_txt";
            CounterShowState = "show";
            CounterAnimState = "add";
        }
    }
}
