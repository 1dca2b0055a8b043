using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Configs
{
    /// <summary>
    /// The free spins' mode (and so the background) that each count of reels on the field shows, read from the
    /// machine's custom config under its name (a reading: no file gives the key).
    /// </summary>
    public class Slot384BackgroundConfig : ICustomGameConfig
    {
        public Dictionary<int, int> ReelSizeToFreeSpinMode { get; set; } = new Dictionary<int, int>();

        public void Load(JObject json)
        {
            ReelSizeToFreeSpinMode = json.ReadDictionary(nameof(ReelSizeToFreeSpinMode), new Dictionary<int, int>());
        }
    }
}
