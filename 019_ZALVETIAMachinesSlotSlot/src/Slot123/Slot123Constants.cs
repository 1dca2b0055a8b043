/*
 * Holds one shared icon index constant, SantaIconIndex, for this machine.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot123
{
    internal class Slot123Constants
    {
        public const int SantaIconIndex = 16;
    }
}
