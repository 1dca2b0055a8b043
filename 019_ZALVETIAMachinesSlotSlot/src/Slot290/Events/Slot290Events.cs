namespace ZALVETIA.Machines.Slot.Slot.Slot290
{
    /// <summary>The family's messages (Slot414's begin re-spins worker sends it).</summary>
    public static class Slot290Events
    {
        /// <summary>The re-spins begin: the background shows the re-spins'.</summary>
        public class ChangeBackgroundReSpins
        {
        }
    }
}
