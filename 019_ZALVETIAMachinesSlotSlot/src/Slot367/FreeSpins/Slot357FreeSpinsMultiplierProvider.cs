namespace ZALVETIA.Machines.Slot.Slot.Slot367.FreeSpins
{
    /// <summary>
    /// The free spins' multiplier of the family's machines, registered by Slot414's free spins module; no file of the
    /// machine asks it anything, so it holds nothing yet.
    /// </summary>
    public class Slot357FreeSpinsMultiplierProvider
    {
    }
}
