using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot340.FakeReels
{
    /// <summary>
    /// Slot340's mystery icons on its fake reels and the icons that may stand in for them (member names invented: no
    /// file gives them).
    /// </summary>
    public interface ISlot340MysteryReplacementConfig
    {
        List<int> MysteryIcons { get; }
        List<int> ReplacementIcons { get; }
    }
}
