/*
 * Settings bag for frames: three scene holder names plus integer durations and a reel-stop delay,
 * all set from outside.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450FramesConfig
    {
        public string FramesHolder { get; set; } 
        public string FramesUpgradeHolder { get; set; } 
        public string FramesIconHolder { get; set; }
        public int FrameTravelDuration { get; set; }
        public int FrameIconAnimationDuration { get; set; }
        public int FrameAddReelsStopDelay { get; set; }
    }
}
