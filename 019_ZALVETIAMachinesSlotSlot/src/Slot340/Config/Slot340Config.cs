using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.Slot.Slot340.FakeReels;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot340.Config
{
    /// <summary>
    /// Slot340's custom config, as its builder module loads it for the machine: the mystery icons on its fake reels and
    /// the icons that stand in for them (keys named after the members).
    /// </summary>
    public class Slot340Config : ICustomGameConfig, ISlot340MysteryReplacementConfig
    {
        public List<int> MysteryIcons { get; private set; } = new List<int>();

        public List<int> ReplacementIcons { get; private set; } = new List<int>();

        public void Load(JObject json)
        {
            MysteryIcons = json.ReadArray(nameof(MysteryIcons), new int[0]).ToList();
            ReplacementIcons = json.ReadArray(nameof(ReplacementIcons), new int[0]).ToList();
        }
    }
}
