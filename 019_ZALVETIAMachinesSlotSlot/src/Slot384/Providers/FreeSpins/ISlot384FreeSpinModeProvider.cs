namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins
{
    /// <summary>
    /// The slot's mode: the base game's (0), or a free spins' mode counted from 1.
    /// </summary>
    public interface ISlot384FreeSpinModeProvider
    {
        int GetCurrentMode();

        int GetBaseMode();
    }
}
