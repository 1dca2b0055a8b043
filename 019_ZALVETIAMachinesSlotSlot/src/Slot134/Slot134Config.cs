using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot134
{
    /// <summary>
    /// Machine 134's own settings: its wheel of fortune's coins multipliers ("coinsMultipliers", none when the key is
    /// absent; the key's name is invented, as no file names it).
    /// </summary>
    public class Slot134Config : ICustomGameConfig, IWheelOfFortuneConfig
    {
        public IEnumerable<float> CoinsMultipliers { get; private set; } = new float[0];

        public virtual void Load(JObject json)
        {
            CoinsMultipliers = JsonUtils.ReadArray(json, "coinsMultipliers", new float[0]);
        }
    }
}
