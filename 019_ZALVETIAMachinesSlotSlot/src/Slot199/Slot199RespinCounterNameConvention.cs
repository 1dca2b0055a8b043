/*
 * Supplies fixed names through the respin counter naming interface: a panel name, a counter text
 * name, and the panel's show and hide state names.
 */
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot199
{
    internal class Slot199RespinCounterNameConvention : IRespinCounterNameConvention
    {
        public string PanelName => "respin_panel";

        public string CounterTextName => "respins_counter";

        public string PanelShowState => "show_anim";

        public string PanelHideState => "hide_anim";
    }
}
