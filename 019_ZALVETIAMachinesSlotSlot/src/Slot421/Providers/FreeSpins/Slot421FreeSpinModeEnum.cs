/*
 * Two free-spin modes with implicit values: RegularFreeSpins is 0, SuperFreeSpins is 1.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins
{
    public enum Slot421FreeSpinModeEnum
    {
        RegularFreeSpins,
        SuperFreeSpins,
    }
}
