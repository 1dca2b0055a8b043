using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Background
{
    /// <summary>
    /// The machine's background (as 450's of the same name): the slot's background control
    /// shows the base game's, the free spins' or the re-spins' state as each spin asks. The node and its states are
    /// invented (no file names them).
    /// </summary>
    public class Slot414CustomBackgroundComponent : CustomBackgroundComponent
    {
        public Slot414CustomBackgroundComponent(string backgroundId = "background", string regularBackground = "regular",
            string freeSpinBackground = "free_spins", string respinBackground = "respins")
            : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {
        }
    }
}
