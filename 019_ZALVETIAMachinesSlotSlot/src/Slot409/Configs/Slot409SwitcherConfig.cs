using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    /// <summary>
    /// Which engines each game mode shows, as the slot parameters add them: the base grid (0), the
    /// free spins' side reels and giant reel (1 to 3), the re-spins' rows (4 to 6), the double
    /// re-spins' left rows (7 to 9) and right rows (10 to 12); and each re-spin row engine's line.
    /// </summary>
    public class Slot409SwitcherConfig : IDefaultSwitcherConfig
    {
        public int RegularSlotMode => 0;
        public int FreeSpinSlotMode => 1;
        public int RespinSlotMode => 2;
        public int DoubleRespinSlotMode => 3;
        public int DoubleReSpinsSlotLeftId => 4;
        public int DoubleReSpinsSlotRightId => 5;

        public IDictionary<int, int> LineIndexByEngineIndex { get; } = new Dictionary<int, int>
        {
            { 4, 0 }, { 5, 1 }, { 6, 2 },
            { 7, 0 }, { 8, 1 }, { 9, 2 },
            { 10, 0 }, { 11, 1 }, { 12, 2 }
        };

        public IList<SlotSwitcherConfig> SlotSwitchers { get; } = new List<SlotSwitcherConfig>
        {
            new SlotSwitcherConfig { GameMode = 0, EngineIndexes = new[] { 0 }, ActiveState = "show", InactiveState = "hide" },
            new SlotSwitcherConfig { GameMode = 1, EngineIndexes = new[] { 1, 2, 3 }, ActiveState = "show", InactiveState = "hide" },
            new SlotSwitcherConfig { GameMode = 2, EngineIndexes = new[] { 4, 5, 6 }, ActiveState = "show", InactiveState = "hide" },
            new SlotSwitcherConfig { GameMode = 3, EngineIndexes = new[] { 7, 8, 9, 10, 11, 12 }, ActiveState = "show", InactiveState = "hide" },
            new SlotSwitcherConfig { GameMode = 4, EngineIndexes = new[] { 7, 8, 9 }, ActiveState = "show", InactiveState = "hide" },
            new SlotSwitcherConfig { GameMode = 5, EngineIndexes = new[] { 10, 11, 12 }, ActiveState = "show", InactiveState = "hide" }
        };
    }
}
