/*
 * Line and reel counts read from the "ParamsConfig" section.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Configs
{
    public class Slot421ParamsConfig
    {
        public int LineCount { get; set; }
        public int ReelCount { get; set; }
    }
}
