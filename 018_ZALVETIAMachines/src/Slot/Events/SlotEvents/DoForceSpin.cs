namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>Spins as if the spin button was pressed.</summary>
        public class DoForceSpin
        {
        }
    }
}
