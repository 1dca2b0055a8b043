using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Icons
{
    /// <summary>
    /// This replaces reel icons with base-game icons or random icons.
    /// </summary>
    public interface ISlot414IconsReplacer
    {
        void SetBaseGameIcons();
        /// <summary>
        /// The result holds one inner list of icon ids per reel.
        /// </summary>
        List<List<int>> GetRandomIcons();
    }
}
