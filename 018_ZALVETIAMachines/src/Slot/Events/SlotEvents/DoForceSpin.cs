namespace ZALVETIA.Machines.Slot.Events.SlotEvents
{
    /// <summary>Spins as if the spin button was pressed.</summary>
    public class DoForceSpin
    {
    }
}
