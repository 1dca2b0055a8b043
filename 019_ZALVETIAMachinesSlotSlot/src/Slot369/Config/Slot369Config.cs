using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Config
{
    /// <summary>The machine's own config (its custom config file): its jackpots' ids and its wheel.</summary>
    public class Slot369Config : ICustomGameConfig
    {
        public Slot369JackpotConfig jackpotConfig { get; private set; }

        public Slot369WheelConfig wheelConfig { get; private set; }

        public void Load(JObject json)
        {
            jackpotConfig = json.ReadObject("JackpotConfig", () => new Slot369JackpotConfig());
            wheelConfig = json.ReadObject("WheelConfig", () => new Slot369WheelConfig());
        }
    }

    /// <summary>The server's id of each jackpot tier.</summary>
    public class Slot369JackpotConfig
    {
        public Dictionary<NamedJackpot, int> TypeToIdMapping { get; set; } = new Dictionary<NamedJackpot, int>();
    }
}
