/*
 * Names the game modes whose switcher entries the fake reels controller looks up by GameMode.
 * BaseGameMode defaults to 0 and ReSpinMode defaults to 1.
 */
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;
using System.Collections.Generic;
using Evtero.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442SwitcherConfig : IDefaultSwitcherConfig
    {
        public int BaseGameMode { get; set; }
        public int ReSpinMode { get; set; } = 1;

        public IList<SlotSwitcherConfig> SlotSwitchers { get; set; }
    }
}
