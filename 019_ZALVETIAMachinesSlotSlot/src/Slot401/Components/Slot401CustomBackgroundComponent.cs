using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot401.Components
{
    /// <summary>
    /// The machine's background (as 367's and 424's of the same name): the reels' background
    /// control shows the base game's, the free spins' or the re-spins' state as each spin asks. The node and its states
    /// are 424's (no file names this machine's).
    /// </summary>
    public class Slot401CustomBackgroundComponent : CustomBackgroundComponent
    {
        public Slot401CustomBackgroundComponent(string backgroundId = "reel_bg_0", string regularBackground = "bg",
            string freeSpinBackground = "fs", string respinBackground = "rs")
            : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {
        }
    }
}
