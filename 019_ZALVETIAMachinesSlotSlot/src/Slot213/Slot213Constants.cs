/*
 * Declares a single shared constant for the Slot213 namespace.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    public class Slot213Constants
    {
        public const int DefaultMultiplierId = 1;
    }
}
