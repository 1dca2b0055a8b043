/*
 * Top-level custom config for this slot: Load reads the IconsConfig, ParamsConfig and
 * AnticipationConfig sections of the game JSON into typed objects, passing each a factory for a
 * new default instance.
 */
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Configs
{
    public class Slot417MainConfig : ICustomGameConfig
    {
        /// <summary>
        /// Private setters mean only Load assigns these, so they stay null until Load has run.
        /// </summary>
        public Slot417IconsConfig Icons { get; private set; }

        public Slot417ParamsConfig ParamsConfig { get; private set; }
        
        public Slot417AnticipationConfig AnticipationConfig { get; private set; }
        
        public void Load(JObject json)
        {
            Icons = JsonUtils.ReadObject(json, "IconsConfig", () => new Slot417IconsConfig());
            
            ParamsConfig = JsonUtils.ReadObject(json, "ParamsConfig", () => new Slot417ParamsConfig());
            AnticipationConfig = JsonUtils.ReadObject(json, "AnticipationConfig", () => new Slot417AnticipationConfig());
        }
    }
}
