/*
 * Supplies scene ids, state names and a sound id for the left free-spins counter. Every value
 * matches the right-hand config except the container id, fs_counter_left.
 */
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    public class Slot409CustomFsIndicatorLeftConfig : ICustomFreeSpinsIndicatorConfig
    {
        public string CounterContainerId { get; set; } = "fs_counter_left";

        public string CounterTxtId { get; set; } = "txt_reSpins";

        public string CounterAnimState { get; set; } = "win";

        public string CounterShowState { get; set; } = "show";

        public string CounterStaticState { get; set; } = "static";

        public string CounterHideState { get; set; } = "hide";

        public string CounterSoundId { get; set; } = "fs_counter_update";
    }
}
