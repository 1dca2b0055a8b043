using ZALVETIA.Machines.Slot.Slot.Slot213.Models;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    /// <summary>
    /// Names the scene holders where the rocks' particles end their flight (the bag) and wrap (names invented).
    /// </summary>
    internal class Slot213HolderNameConvention : IHolderNameConvention
    {
        public string EndFlyHolderName => "bag";
        public string WrapHolderName => "fly_holder";
    }
}
