/*
 * Holds every section of the game's custom configuration and replaces the sections from JSON in
 * Load. Each property starts with a default instance, so callers see non-null sections even before
 * Load runs. Load then assigns each section through JsonUtils.ReadObject, passing a factory that
 * creates a fresh default of the same type.
 */
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455MainConfig : ICustomGameConfig
    {
        public Slot455IconsConfig Icons { get; private set; } = new Slot455IconsConfig();

        public Slot455ParamsConfig ParamsConfig { get; private set; } = new Slot455ParamsConfig();

        public Slot455AnticipationConfig AnticipationConfig { get; private set; } = new Slot455AnticipationConfig();

        /// <summary>
        /// Load never assigns SwitcherConfig, so it always keeps the built-in switcher table.
        /// </summary>
        public Slot455SwitcherConfig SwitcherConfig { get; private set; } = new Slot455SwitcherConfig();

        public Slot455JackpotsConfig JackpotsConfig { get; private set; } = new Slot455JackpotsConfig();

        public Slot455ReSpinsConfig ReSpinsConfig { get; private set; } = new Slot455ReSpinsConfig();
        
        public Slot455RespinsFakeReelsConfig ReSpinFakeReelsConfig { get; private set; } = new Slot455RespinsFakeReelsConfig();
        
        public Slot455StickyIconConfig StickyIconConfig { get; private set; } = new Slot455StickyIconConfig();
        
        public Slot455ReelsAreaIconMovementConfig ReelsAreaIconMovementConfig { get; private set; } =
            new Slot455ReelsAreaIconMovementConfig();

        public Slot455ReSpinEndFlowConfig ReSpinEndFlowConfig { get; private set; } = new Slot455ReSpinEndFlowConfig();

        public Slot455FlyConfig FlyConfig { get; private set; } = new Slot455FlyConfig();

        public Slot455CustomReSpinsIndicatorConfig ReSpinsIndicatorConfig { get; private set; } =
            new Slot455CustomReSpinsIndicatorConfig();

        /// <summary>
        /// Section keys are not uniform. The first three calls use the literal keys SlotConfig,
        /// IconsConfig and jackpotsConfig (with a lower-case j), while the rest use nameof, so
        /// renaming those properties changes the JSON key they read.
        /// </summary>
        public void Load(JObject json)
        {
            ParamsConfig = JsonUtils.ReadObject(json, "SlotConfig", () => new Slot455ParamsConfig());
            Icons = JsonUtils.ReadObject(json, "IconsConfig", () => new Slot455IconsConfig());
            // The jackpot tables are private field initializers with no public setters, so they
            // come from the class itself and not from this section.
            JackpotsConfig = JsonUtils.ReadObject(json, "jackpotsConfig", () => new Slot455JackpotsConfig());
            ReSpinsConfig = JsonUtils.ReadObject(json, nameof(ReSpinsConfig), () => new Slot455ReSpinsConfig());
            AnticipationConfig = JsonUtils.ReadObject(json, nameof(AnticipationConfig), () => new Slot455AnticipationConfig());
            ReelsAreaIconMovementConfig = JsonUtils.ReadObject(json, nameof(ReelsAreaIconMovementConfig), () => new Slot455ReelsAreaIconMovementConfig());
            ReSpinEndFlowConfig = JsonUtils.ReadObject(json, nameof(ReSpinEndFlowConfig), () => new Slot455ReSpinEndFlowConfig());
            FlyConfig = JsonUtils.ReadObject(json, nameof(FlyConfig), () => new Slot455FlyConfig());
            ReSpinsIndicatorConfig = JsonUtils.ReadObject(json, nameof(ReSpinsIndicatorConfig), () => new Slot455CustomReSpinsIndicatorConfig());
            ReSpinFakeReelsConfig = JsonUtils.ReadObject(json, nameof(ReSpinFakeReelsConfig), () => new Slot455RespinsFakeReelsConfig());
            StickyIconConfig = JsonUtils.ReadObject(json, nameof(StickyIconConfig), () => new Slot455StickyIconConfig());
        }
    }
}
