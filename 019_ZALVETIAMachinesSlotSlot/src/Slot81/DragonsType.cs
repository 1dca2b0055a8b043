/*
 * Enumerates dragon kinds, with None as 0, followed by colors and then start and finish markers.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal enum DragonsType
    {
        None,
        Blue,
        Red,
        Gold,
        StartFreeSpins,
        FinishDragon
    }
}
