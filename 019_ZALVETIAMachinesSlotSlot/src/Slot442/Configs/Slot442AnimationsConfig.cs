/*
 * Holds integer timing values for the game's animation and sound steps, as read from the
 * AnimationsConfig section.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442AnimationsConfig
    {
        public int AfterSlotStopDelay { get; set; }
        public int WinFooterAnimationDuration { get; set; }
        public int ReplaceCreditValueDelay { get; set; }
        public int FsWinAnimationDelay { get; set; }
        public int CollectSoundDuration { get; set; }
    }
}
