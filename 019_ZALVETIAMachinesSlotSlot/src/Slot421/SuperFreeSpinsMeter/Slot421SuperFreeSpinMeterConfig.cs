/*
 * Holds the settings for the super free spins meter: which scene node to drive, the format strings
 * for its state events, which milestone key to read, and the numbers used to offset the meter
 * value and time its animation.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter
{
    public class Slot421SuperFreeSpinMeterConfig
    {
        public string MeterNodeId { get; set; }
        public string MilestonePattern { get; set; }
        public string MilestoneIdlePattern { get; set; }
        public string Key { get; set; }
        public int MilestoneDefault { get; set; }
        public int SuperFreeSpinsMilestone { get; set; }
        public int IndexOffset { get; set; }
        public int MilestoneValueForAnticipation { get; set; }
        public int AnimationStepDuration { get; set; }
        public int WinSuperFreeSpinsAnimationDuration { get; set; }
    }
}
