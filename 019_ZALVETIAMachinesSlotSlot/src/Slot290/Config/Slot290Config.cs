using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot290.Config
{
    /// <summary>
    /// Slot290's custom config, as its builder module loads it for the machine: its slot switcher's modes (key named
    /// after the member).
    /// </summary>
    public class Slot290Config : ICustomGameConfig, ISlot290SwitcherConfig
    {
        public IList<SlotSwitcherConfig> SlotSwitchers { get; private set; } = new List<SlotSwitcherConfig>();

        public void Load(JObject json)
        {
            SlotSwitchers = json.ReadArray(nameof(SlotSwitchers), new SlotSwitcherConfig[0]);
        }
    }
}
