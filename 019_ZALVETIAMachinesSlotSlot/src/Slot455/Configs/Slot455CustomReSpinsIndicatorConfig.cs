/*
 * Scene element ids and state names for the re-spins indicator, filled from the
 * ReSpinsIndicatorConfig section.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455CustomReSpinsIndicatorConfig
    {
        public string ReSpinsPanel { get; set; }
        public string TxtReSpins { get; set; }
        public string WinRsState { get; set; }
        public string ShowRsState { get; set; }
    }
}
