using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.Components
{
    /// <summary>
    /// Slot390's free spins counter (as 370's): its nodes and states in the slot's scene (invented names: no file gives
    /// them), hidden as the game starts.
    /// </summary>
    public class Slot390FreeSpinIndicatorComponent : CustomFreeSpinsIndicatorComponent
    {
        public Slot390FreeSpinIndicatorComponent(ICustomFreeSpinsIndicatorController indicator, DefaultCustomFreeSpinsIndicatorConfig config)
            : base(indicator)
        {
            config.CounterContainerId = "fs_counter";
            config.CounterTxtId = "fs_counter_text";
            config.CounterShowState = "show";
            config.CounterAnimState = "update";
        }
    }
}
