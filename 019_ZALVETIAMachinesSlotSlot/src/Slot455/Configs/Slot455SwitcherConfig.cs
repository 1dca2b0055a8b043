/*
 * Fixed table that ties each game mode to its reel engine indexes and its show/hide states. Base
 * mode 0 uses engine 0, free-spin mode 1 uses engine 1, and re-spin mode 2 uses engines 2, 3 and
 * 4.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455SwitcherConfig : IDefaultSwitcherConfig
    {
        public int BaseGameMode { get; private set; }

        public int ReSpinMode { get; private set; } = 2;
        
        public int FreeSpinMode { get; private set; } = 1;

        public IList<SlotSwitcherConfig> SlotSwitchers { get; } = new List<SlotSwitcherConfig>
        {
            new SlotSwitcherConfig
            {
                // new int[1] is a one-element array holding 0, so base mode runs engine 0.
                GameMode = 0,
                EngineIndexes = new int[1],
                ActiveState = "show",
                InactiveState = "hide"
            },
            new SlotSwitcherConfig
            {
                GameMode = 1,
                EngineIndexes = new []{ 1 },
                ActiveState = "show",
                InactiveState = "hide"
            },
            new SlotSwitcherConfig
            {
                GameMode = 2,
                EngineIndexes = new []{ 2, 3, 4 },
                ActiveState = "show",
                InactiveState = "hide"
            }
        };

        /// <summary>
        /// Returns a new list built from the first switcher with the given mode, so changing it
        /// does not alter the table. An unknown mode, such as 3, gives null.
        /// </summary>
        public List<int> GetModeEngineIndexes(int mode)
        {
            return SlotSwitchers.FirstOrDefault(s => s.GameMode == mode)?.EngineIndexes?.ToList();
        }
    }
}
