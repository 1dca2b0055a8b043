using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot163
{
    /// <summary>
    /// Slot 163's custom configuration, which its mini game 200 is made with (it reads none of it; the slot's own
    /// sections, its icons, random wild, monster book and progressive, come with the slot's folder).
    /// </summary>
    public class Slot163Config : ICustomGameConfig
    {
        public void Load(JObject json)
        {
        }
    }
}
