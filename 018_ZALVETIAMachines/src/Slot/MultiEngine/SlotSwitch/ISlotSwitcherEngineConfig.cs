using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;

namespace ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch
{
    /// <summary>The game modes of a multi-engine slot, each with its engines and scene states.</summary>
    public interface ISlotSwitcherEngineConfig
    {
        /// <summary>One entry per game mode.</summary>
        IList<SlotSwitcherConfig> SlotSwitchers { get; }

        /// <summary>The indexes of the engines that play in the mode, as its entry lists them.</summary>
        IList<int> GetModeEngineIndexes(int mode) => SlotSwitchers.First(s => s.GameMode == mode).EngineIndexes;
    }
}
