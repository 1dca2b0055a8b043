using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot370.FreeSpins
{
    /// <summary>
    /// Machine 370's free spins counter, which 421 takes for its own (no file holds 370's folder; 421's
    /// free spins module uses it): the counter's nodes and states in the slot's scene (invented names: no file gives them),
    /// hidden as the game starts.
    /// </summary>
    public class Slot370CustomFreeSpinsIndicatorComponent : CustomFreeSpinsIndicatorComponent
    {
        public Slot370CustomFreeSpinsIndicatorComponent(ICustomFreeSpinsIndicatorController indicator, DefaultCustomFreeSpinsIndicatorConfig config)
            : base(indicator)
        {
            config.CounterContainerId = "fs_counter";
            config.CounterTxtId = "fs_counter_text";
            config.CounterShowState = "show";
            config.CounterAnimState = "update";
        }
    }
}
