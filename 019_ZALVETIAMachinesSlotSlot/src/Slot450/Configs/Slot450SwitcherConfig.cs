/*
 * Declares a single switcher for game mode 0 over engine 0, with ActiveState 'show' and
 * InactiveState 'hide'. BaseGameMode is never assigned here, so it stays 0.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450SwitcherConfig : IDefaultSwitcherConfig
    {
        public int BaseGameMode { get; private set; }

        public IList<SlotSwitcherConfig> SlotSwitchers { get; } = new List<SlotSwitcherConfig>
        {
            new SlotSwitcherConfig // regular game SWITCHER
            {
                GameMode = 0,
                EngineIndexes = new[] {0},
                ActiveState = "show",
                InactiveState = "hide"
            }
        };
    }
}
