/*
 * Game-specific configuration for this slot, loaded from one JSON object. Each named section
 * becomes a typed sub-config that other code reads; for example, the fake-reels provider takes
 * SuperFreeSpinsFakeReels for super free spins. The setters are private, so every property stays
 * null until Load runs, and only another Load call replaces them.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Configs
{
    public class Slot421MainConfig : ICustomGameConfig
    {
        public Slot421IconsConfig Icons     { get; private set; }
        public Slot421ParamsConfig ParamsConfig  { get; private set; }
        public Slot421PrecogConfig PrecogConfig  { get; private set; }
        public Slot421WheelConfig WheelConfig  { get; private set; }
        public List<List<int>> SuperFreeSpinsFakeReels { get; private set; }
        public Slot421CartsConfig CartsConfig { get; private set; }
        public Slot421NudgeConfig NudgeConfig { get; private set; }
        public Slot421FireBallConfig FireBallConfig { get; private set; }
        public Slot421SuperFreeSpinMeterConfig SuperFreeSpinMeterConfig { get; private set; }
        
        /// <summary>
        /// Each section is read by its JSON key, paired with a factory that builds a new empty
        /// object of the target type. The key strings must match the JSON exactly and sometimes
        /// differ from the property names: "IconsConfig" fills Icons. Renaming a property therefore
        /// does not change which section it reads.
        /// </summary>
        public void Load(JObject json)
        {
            Icons = json.ReadObject("IconsConfig", () => new Slot421IconsConfig());
            ParamsConfig = json.ReadObject("ParamsConfig", () => new Slot421ParamsConfig());
            WheelConfig = json.ReadObject("WheelConfig", () => new Slot421WheelConfig());
            PrecogConfig = json.ReadObject("PrecogConfig", () => new Slot421PrecogConfig());
            SuperFreeSpinsFakeReels = json.ReadObject("SuperFreeSpinsFakeReels", () => new List<List<int>>());
            CartsConfig = json.ReadObject("CartsConfig", () => new Slot421CartsConfig());
            NudgeConfig = json.ReadObject("NudgeConfig", () => new Slot421NudgeConfig());
            FireBallConfig = json.ReadObject("FireBallConfig", () => new Slot421FireBallConfig());
            SuperFreeSpinMeterConfig = json.ReadObject("SuperFreeSpinMeterConfig", () => new Slot421SuperFreeSpinMeterConfig());
        }
    }
}
