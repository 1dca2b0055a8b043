using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot236
{
    /// <summary>
    /// Slot236's custom config as its builder's module loads it for the machine's id: the icon its random wilds
    /// show (the key and its default are invented).
    /// </summary>
    public class Slot236Config : ICustomGameConfig, ISlot236Config
    {
        public int RandomWildIconId { get; private set; } = 1;

        public void Load(JObject json)
        {
            RandomWildIconId = JsonUtils.ReadInt(json, "randomWildIconId", RandomWildIconId);
        }
    }
}
