/*
 * Describes which reel engines belong to each slot mode. Mode 0 uses engine 0, and mode 1 uses
 * engines 1 and 2. The same mapping appears twice: once as an index dictionary read through
 * GetModeEngineIndexes, and once as switcher entries with "show" and "hide" states.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451SwitcherConfig : IDefaultSwitcherConfig
    {
        public int RegularSlotMode => 0;
        /// <summary>
        /// Has no setter, initializer or constructor assignment, so it always reads 0, the same
        /// value as RegularSlotMode.
        /// </summary>
        public int FreeSpinSlotMode { get; }
        public int DoubleFreeSpinsMode { get; private set; } = 1;
        public int RespinSlotMode { get; } = 2;
        public const int BgEngine = 0;
        public const int FreeSpinsEngineId = 0;
        public const int LeftReelEngineId = 1;
        public const int RightReelEngineId = 2;

        /// <summary>
        /// Builds a new dictionary on every access. Its keys, RegularSlotMode and
        /// DoubleFreeSpinsMode, must differ, or the initializer throws on a duplicate key.
        /// </summary>
        public IDictionary<int, IList<int>> SlotModeEngineIndexes =>
            new Dictionary<int, IList<int>>
            {
                {
                    RegularSlotMode, new List<int>
                    {
                        BgEngine
                    }
                },

                {
                    DoubleFreeSpinsMode, new List<int>
                    {
                        LeftReelEngineId, RightReelEngineId
                    }
                },
            };
    
        public IList<int> GetModeEngineIndexes(int mode)
        {
            // Any mode other than 0 and 1, including RespinSlotMode 2, throws
            // KeyNotFoundException.
            return SlotModeEngineIndexes[mode];
        }

        public IList<SlotSwitcherConfig> SlotSwitchers { get; } = new List<SlotSwitcherConfig>()
        {
            new SlotSwitcherConfig()
            {
                // The game modes and engine indexes here are literals that mirror
                // SlotModeEngineIndexes, so changing one table needs the same change in the other.
                GameMode = 0,
                EngineIndexes = new int[1]{0},
                ActiveState = "show",
                InactiveState = "hide"
            },
            
            new SlotSwitcherConfig()
            {
                GameMode = 1,
                EngineIndexes = new[]{1,2},
                ActiveState = "show",
                InactiveState = "hide"
            },
        };
    }
}
