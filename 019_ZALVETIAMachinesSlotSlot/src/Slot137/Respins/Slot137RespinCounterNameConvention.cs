namespace ZALVETIA.Machines.Slot.Slot.Slot137.Respins
{
    /// <summary>The node ids and states of machine 137's re-spins' counter panel (invented: no file gives them; 190's ids).</summary>
    public class Slot137RespinCounterNameConvention : ISlot137RespinCounterNameConvention
    {
        public string PanelName => "respin_panel";

        public string CounterTextName => "respin_txt";

        public string PanelShowState => "show";

        public string PanelHideState => "hide";

        public string PanelUpdateState => "update";
    }
}
