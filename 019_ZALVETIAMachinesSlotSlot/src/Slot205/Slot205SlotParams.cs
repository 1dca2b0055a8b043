using ZALVETIA.Machines.Slot.Slot.Slot144;

namespace ZALVETIA.Machines.Slot.Slot.Slot205
{
    /// <summary>Machine 205's reels: its sibling 144's (whose stop and footer its own stand on).</summary>
    internal class Slot205SlotParams : Slot144SlotParams
    {
    }
}
