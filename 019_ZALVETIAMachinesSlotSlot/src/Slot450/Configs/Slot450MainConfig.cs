/*
 * Aggregates all Slot450 configuration sections. Each property starts with a fresh instance, so
 * none is null before Load runs. Load then replaces each section from its JSON key through
 * JsonUtils.ReadObject, with a factory that builds a new instance. The condition registrar reads
 * Icons and SuperWheelMeterConfig from here.
 */
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450MainConfig : ICustomGameConfig
    {
        /// <summary>
        /// Private setters leave Load as the only place that replaces a section after construction.
        /// </summary>
        public Slot450IconsConfig Icons { get; private set; } = new Slot450IconsConfig();

        public Slot450ParamsConfig ParamsConfig { get; private set; } = new Slot450ParamsConfig();
        
        public Slot450AnticipationConfig AnticipationConfig { get; private set; } = new Slot450AnticipationConfig();
        
        /// <summary>
        /// No key in Load reads this section, so it always keeps the instance built by this
        /// initializer.
        /// </summary>
        public Slot450SwitcherConfig SwitcherConfig { get; private set; } = new Slot450SwitcherConfig();

        public Slot450JackpotsConfig JackpotsConfig { get; private set; } = new Slot450JackpotsConfig();
        
        public Slot450FramesConfig FramesConfig { get; private set; } = new Slot450FramesConfig();
        
        public Slot450CoinsConfig CoinsConfig { get; private set; } = new Slot450CoinsConfig();
        
        public Slot450CharacterConfig CharacterConfig { get; private set; } = new Slot450CharacterConfig();

        public Slot450WheelConfig WheelConfig { get; private set; } = new Slot450WheelConfig();

        public Slot450SuperWheelMeterConfig SuperWheelMeterConfig { get; private set; } = new Slot450SuperWheelMeterConfig();

        /// <summary>
        /// Key names do not always match property names. SuperWheelMeterConfig comes from 'meter',
        /// JackpotsConfig from 'jackpotsConfig' and AnticipationConfig from 'anticipation'.
        /// </summary>
        public void Load(JObject json)
        {
            ParamsConfig = JsonUtils.ReadObject(json, "params", () => new Slot450ParamsConfig());
            Icons = JsonUtils.ReadObject(json, "icons", () => new Slot450IconsConfig());
            AnticipationConfig = JsonUtils.ReadObject( json, "anticipation", () => new Slot450AnticipationConfig());
            JackpotsConfig = JsonUtils.ReadObject(json, "jackpotsConfig", () => new Slot450JackpotsConfig());
            FramesConfig = JsonUtils.ReadObject(json, "frames", () => new Slot450FramesConfig());
            CoinsConfig = JsonUtils.ReadObject(json, "coins", () => new Slot450CoinsConfig());
            CharacterConfig = JsonUtils.ReadObject(json, "character", () => new Slot450CharacterConfig());
            WheelConfig = JsonUtils.ReadObject(json, "wheel", () => new Slot450WheelConfig());
            SuperWheelMeterConfig = JsonUtils.ReadObject(json, "meter", () => new Slot450SuperWheelMeterConfig());
        }
    }
}
