/*
 * Holds the public Slot95 constant for the Santa icon index.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot95
{
    public static class Slot95Constants
    {
        public const int SantaIconIndex = 18;
    }
}
