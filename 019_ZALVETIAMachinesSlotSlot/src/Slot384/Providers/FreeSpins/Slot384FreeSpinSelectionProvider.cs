/*
 * Holds the player's free-spin selection as a settable integer.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins
{
    public class Slot384FreeSpinSelectionProvider : ISlot384FreeSpinSelectionProvider
    {
        public int UserSelection { get; set; }
    }
}
