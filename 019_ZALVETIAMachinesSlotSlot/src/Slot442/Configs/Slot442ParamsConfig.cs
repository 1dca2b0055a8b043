/*
 * Holds the game's integer parameters: line and reel counts, the regular engine index and three
 * meter settings.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442ParamsConfig
    {
        public int LineCount { get; set; }
        public int ReelCount { get; set; }
        public int RegularEngineIndex { get; set; }
		
        public int MeterProgressionTriggerValue { get; set; }
        public int MeterStartIndex { get; set; }
        public int MeterMaxWinNodes { get; set; }
    }
}
