/*
 * Supplies two fixed holder names, "fly_end_holder" for the end of a flight and "fly_holder" as
 * the wrap holder.
 */
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;

namespace ZALVETIA.Machines.Slot.Slot.Slot222
{
    public class Slot222HolderNameConvention : IHolderNameConvention
    {
        public string EndFlyHolderName => "fly_end_holder";
        public string WrapHolderName => "fly_holder";
    }
}
