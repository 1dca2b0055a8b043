/*
 * Enumerates BeerFest free spin kinds; None is 0, the default value.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    public enum BeerFestFreeSpinsType
    {
        None,
        Ordinary,
        Sticky,
        Cloning
    }
}
