using System.Collections.Generic;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.SlotMode
{
    /// <summary>The reel engines that play in one game mode of a multi-engine slot (a re-spins grid, a free spins grid).</summary>
    public interface ISlotModeEnginesProvider
    {
        /// <summary>The mode's engines, row by row as they lie on the view (the re-spins' setters take one a line).</summary>
        IList<IReelEngine> ReelEngines { get; }
    }
}
