/*
 * Lists the three spin modes of the Slot214 switcher: regular spins and two named spin kinds.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot214.Switcher
{
    public enum SlotMode
    {
        RegularSpins,
        IreneSpins,
        SherlockSpins
    }
}
