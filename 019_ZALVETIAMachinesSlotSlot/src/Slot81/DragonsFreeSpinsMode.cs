/*
 * Enumerates dragon free spin modes: None is 0, One is 1 and Double is 2.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal enum DragonsFreeSpinsMode
    {
        None,
        One,
        Double
    }
}
