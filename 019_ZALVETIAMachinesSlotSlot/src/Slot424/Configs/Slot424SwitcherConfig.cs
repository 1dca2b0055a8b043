/*
 * Engine switching settings: five reel id constants 0 to 4, the base and re-spin mode numbers, and
 * a single switcher entry that shows engine 0 in game mode 0.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424SwitcherConfig : IDefaultSwitcherConfig
    {
        public const int ReelId1 = 0;
        public const int ReelId2 = 1;
        public const int ReelId3 = 2;
        public const int ReelId4 = 3;
        public const int ReelId5 = 4;

        /// <summary>
        /// BaseGameMode defaults to 0 and ReSpinMode to 1. Their private setters keep these values
        /// unless the class itself sets them.
        /// </summary>
        public int BaseGameMode { get; private set; }
        public int ReSpinMode { get; private set; } = 1;
        /// <summary>
        /// The property is getter-only, but the list it returns can still be changed.
        /// </summary>
        public IList<SlotSwitcherConfig> SlotSwitchers { get; } = new List<SlotSwitcherConfig>
        {
            new SlotSwitcherConfig
            {
                GameMode = 0,
                EngineIndexes = new [] {0},
                ActiveState = "show",
                InactiveState = "hide",
            },
        };
    }
}
