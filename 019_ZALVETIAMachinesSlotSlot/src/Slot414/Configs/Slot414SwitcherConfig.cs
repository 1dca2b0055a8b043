using System.Collections.Generic;
using System.Linq;
using Evtero;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Configs
{
    /// <summary>
    /// The machine's game modes (base game, free spins, re-spins and the extended re-spins' grid) and the board's cell
    /// that each re-spin engine stands on.
    /// </summary>
    public class Slot414SwitcherConfig : IDefaultSwitcherConfig
    {
        public int RegularEngineIndex { get; set; }

        public int FreeSpinsEngineIndex { get; set; } = 1;

        public int ReSpinsEngineIndex { get; set; } = 2;

        public int ExtendedReSpinsEngineIndex { get; set; } = 3;

        public Dictionary<int, Point> EngineToSlotPositionMapping { get; set; } = new Dictionary<int, Point>();

        public IList<SlotSwitcherConfig> SlotSwitchers { get; set; }

        /// <summary>The engines of a mode, as the machine's readers take them (a list).</summary>
        public List<int> GetModeEngineIndexes(int mode) => SlotSwitchers.First(s => s.GameMode == mode).EngineIndexes.ToList();
    }
}
