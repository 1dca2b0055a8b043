/*
 * Icon indices of the two dancer symbols, used by the symbol enumerator.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class CabaretRougeConstants
    {
        public const int ORDINARY_DANCER_INDEX = 12;

        public const int FREE_SPINS_DANCER_INDEX = 13;
    }
}
