/*
 * Root game config that groups the section configs. Each property starts as a default instance
 * from its initializer, so it is non-null before loading. Load replaces sections from named keys
 * of a JObject, handing JsonUtils.ReadObject a factory for a fresh default instance each time.
 * SwitcherConfig is not read by Load, so it always keeps its built-in instance.
 */
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451MainConfig : ICustomGameConfig
    {
        public Slot451IconsConfig Icons { get; private set; } = new Slot451IconsConfig();
        
        public DefaultParamsConfig ParamsConfig { get; private set; } = new DefaultParamsConfig();
        
        public Slot451AnticipationConfig AnticipationConfig { get; private set; } = new Slot451AnticipationConfig();

        public Slot451SwitcherConfig SwitcherConfig { get; private set; } = new Slot451SwitcherConfig();

        public Slot451JackpotsConfig JackpotsConfig { get; private set; } = new Slot451JackpotsConfig();
        
        public Slot451ScatterConfig ScatterConfig { get; private set; } = new Slot451ScatterConfig();
        
        public Slot451FreeSpinsConfig FreeSpinsConfig { get; private set; } = new Slot451FreeSpinsConfig();
        
        public Slot451ReelStopConfig ReelStopConfig { get; private set; } = new Slot451ReelStopConfig();
        
        public BowlConfiguration BowlConfiguration { get; private set; } = new BowlConfiguration();

        /// <summary>
        /// Keys differ from the property names in places: Icons reads "IconsConfig",
        /// AnticipationConfig reads "anticipation" and JackpotsConfig reads "jackpotsConfig". The
        /// JSON must use these exact spellings.
        /// </summary>
        public void Load(JObject json)
        {
            // This key comes from nameof, so renaming the ParamsConfig property also changes the
            // JSON key it reads. The other keys are fixed literals.
            ParamsConfig =
                JsonUtils.ReadObject<DefaultParamsConfig>(json, nameof(ParamsConfig), () => new DefaultParamsConfig());

            Icons = JsonUtils.ReadObject<Slot451IconsConfig>(json, "IconsConfig", () => new Slot451IconsConfig());

            FreeSpinsConfig = JsonUtils.ReadObject<Slot451FreeSpinsConfig>(json, "FreeSpinsConfig", () => new Slot451FreeSpinsConfig());

            BowlConfiguration = JsonUtils.ReadObject<BowlConfiguration>(json, "BowlConfiguration", () => new BowlConfiguration());
            
            ScatterConfig = JsonUtils.ReadObject<Slot451ScatterConfig>(json, "ScatterConfig", () => new Slot451ScatterConfig());

            ReelStopConfig = JsonUtils.ReadObject<Slot451ReelStopConfig>(json, "ReelStopConfig", () => new Slot451ReelStopConfig());

            AnticipationConfig =
                JsonUtils.ReadObject<Slot451AnticipationConfig>(json, "anticipation",
                    () => new Slot451AnticipationConfig());
            
            JackpotsConfig = JsonUtils.ReadObject<Slot451JackpotsConfig>(json, "jackpotsConfig", () => new Slot451JackpotsConfig());
        }
    }
}
