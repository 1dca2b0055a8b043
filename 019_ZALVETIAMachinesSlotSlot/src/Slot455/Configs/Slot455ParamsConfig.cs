/*
 * Grid size and regular engine index, read from the SlotConfig section. The defaults are 3 lines,
 * 5 reels and engine 0.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455ParamsConfig
    {
        public int RegularEngineIndex { get; set; }
        
        public int LineCount { get; set; } = 3;
        
        public int ReelCount { get; set; } = 5;
    }
}
