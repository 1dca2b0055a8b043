using ZALVETIA.Machines.Slot.CheatArea;

namespace ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder
{
    /// <summary>The area over the reels that a tap picks the next spin's cheat in (test builds), once the slot has placed it.</summary>
    public interface ITouchAreaProvider
    {
        AbstractCheatArea TouchArea { get; }
    }
}
