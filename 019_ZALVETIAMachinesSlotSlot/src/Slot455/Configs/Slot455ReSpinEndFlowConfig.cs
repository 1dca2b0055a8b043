/*
 * Delay, multiplier text format and counter reveal state id for the end of re-spins, read from the
 * ReSpinEndFlowConfig section.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455ReSpinEndFlowConfig
    {
        public int RevealDelay { get; set; }
        
        public string MultiplierFormat { get; set; }
        
        public string CountersRevealStateId { get; set; }
    }
}
