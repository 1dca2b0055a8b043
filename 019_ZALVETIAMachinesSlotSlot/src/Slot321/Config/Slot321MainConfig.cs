using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Config
{
    /// <summary>
    /// Machine 321's custom config, which its free spins' indicator is made with (its builder module, out of the build,
    /// reads its sections: they come with it).
    /// </summary>
    public class Slot321MainConfig : ICustomGameConfig
    {
        public void Load(JObject json)
        {
        }
    }
}
