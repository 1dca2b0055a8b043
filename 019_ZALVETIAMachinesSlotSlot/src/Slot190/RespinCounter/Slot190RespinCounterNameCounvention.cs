using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot190.RespinCounter
{
    /// <summary>
    /// The node ids and state names of machine 190's re-spins' counter panel (invented: the
    /// ids 200's re-spins' panel looks up, its show and hide states).
    /// </summary>
    internal class Slot190RespinCounterNameCounvention : IRespinCounterNameConvention
    {
        public string PanelName => "respin_panel";

        public string CounterTextName => "respin_txt";

        public string PanelShowState => "show";

        public string PanelHideState => "hide";
    }
}
