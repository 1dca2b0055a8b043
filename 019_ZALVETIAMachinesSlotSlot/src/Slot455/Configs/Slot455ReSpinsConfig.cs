/*
 * Re-spin delays for reel stops, counter start, spin start and landing, read from the
 * ReSpinsConfig section. All of them default to 0.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455ReSpinsConfig
    {
        public int DelayPerReelStop { get; set; }
        
        public int ReSpinCounterStartDelay { get; set; }
        
        public int ReSpinSpinStartDelay { get; set; }
        
        public int LandingDelay { get; set; }
    }
}
