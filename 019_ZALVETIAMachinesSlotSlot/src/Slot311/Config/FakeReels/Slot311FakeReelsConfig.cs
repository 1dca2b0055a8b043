using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Config.FakeReels
{
    /// <summary>Slot311's fake reels' section of its config: the mystery icons its strips hold (member name invented: no file gives it).</summary>
    public class Slot311FakeReelsConfig
    {
        public List<int> MysteryIcons { get; set; } = new List<int>();
    }
}
