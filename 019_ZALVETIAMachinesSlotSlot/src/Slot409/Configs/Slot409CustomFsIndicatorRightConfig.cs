/*
 * Supplies the same counter text id, state names and sound id as the left-hand config. Only the
 * container differs, fs_counter_right, so both counters animate alike.
 */
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    public class Slot409CustomFsIndicatorRightConfig : ICustomFreeSpinsIndicatorConfig
    {
        public string CounterContainerId { get; set; } = "fs_counter_right";

        public string CounterTxtId { get; set; } = "txt_reSpins";

        public string CounterAnimState { get; set; } = "win";

        public string CounterShowState { get; set; } = "show";

        public string CounterStaticState { get; set; } = "static";

        public string CounterHideState { get; set; } = "hide";

        public string CounterSoundId { get; set; } = "fs_counter_update";
    }
}
