/*
 * A plain holder of Min, Max and Value integers, with no checks.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424CycleRangeConfig
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public int Value { get; set; }
    }
}
