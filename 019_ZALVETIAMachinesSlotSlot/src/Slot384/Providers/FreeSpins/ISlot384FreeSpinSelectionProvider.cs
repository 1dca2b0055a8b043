namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins
{
    /// <summary>
    /// The free spins' mode the player chose.
    /// </summary>
    public interface ISlot384FreeSpinSelectionProvider
    {
        int UserSelection { get; set; }
    }
}
