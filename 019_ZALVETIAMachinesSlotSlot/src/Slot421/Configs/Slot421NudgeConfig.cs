/*
 * Nudge settings from "NudgeConfig": signed direction values, velocity and timing integers, scene
 * ids for the holder and animation nodes, an offset step, and two sound ids.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Configs
{
    public class Slot421NudgeConfig
    {
        public int NegativeDirection { get; set; }
        public int PositiveDirection { get; set; }
        public int Velocity { get; set; }
        public int NudgeDelay { get; set; }
        public int IconAnimationLength { get; set; }
        public string NudgeHolderId { get; set; }
        public string AnimIconsHolderId { get; set; }
        public string NudgeAnimationId { get; set; }
        public int OffsetStep { get; set; }
        public string NudgeSoundId { get; set; }
        public string NudgeWithScatterSoundId { get; set; }
    }
}
