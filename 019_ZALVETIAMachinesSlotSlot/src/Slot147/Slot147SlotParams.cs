using ZALVETIA.Machines.Slot.Slot.Slot142;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>Machine 147's reels: its sibling 142's (one engine of 5 reels by 3 rows, 30 lines, its scatters and wilds).</summary>
    internal class Slot147SlotParams : Slot142SlotParams
    {
    }
}
