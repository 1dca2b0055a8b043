using ZALVETIA.Machines.Slot.Slot.Slot115;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    /// <summary>
    /// 128's bush, which its builder puts in place of 115's: 115's bush, as no file gives 128's its own.
    /// </summary>
    internal class Slot128BushAnimComponent : Slot115BushAnimComponent
    {
    }
}
