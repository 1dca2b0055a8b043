using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Components
{
    /// <summary>
    /// Slot377's background, as its builder adds it: the regular one, the free spins' one in free spins (the machine has
    /// no re-spins of its own, so they show the free spins' too). The node names are invented (no file gives them).
    /// </summary>
    public class Slot377CustomBackgroundComponent : CustomBackgroundComponent
    {
        public Slot377CustomBackgroundComponent(string backgroundId = "background", string regularBackground = "bg",
            string freeSpinBackground = "fs", string respinBackground = "fs")
            : base(backgroundId, regularBackground, freeSpinBackground, respinBackground)
        {
        }
    }
}
