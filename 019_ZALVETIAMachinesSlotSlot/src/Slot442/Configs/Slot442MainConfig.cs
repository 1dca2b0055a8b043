/*
 * Loads the game's custom configuration from one JSON object, reading each section under its own
 * key, from IconsConfig through AnimationsConfig. Six of the properties have private setters, so
 * Load is the only place they get set, and they stay null until it runs. FakeReelsConfig and
 * AnimationsConfig can also be set from outside.
 */
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442MainConfig : ICustomGameConfig
    {
        public Slot442IconsConfig Icons { get; private set; }
        public Slot442ParamsConfig ParamsConfig { get; private set; }
        public Slot442SwitcherConfig SwitcherConfig { get; private set; }
        public Slot442StackedReelsFeatureConfig StackedReelsFeatureConfig { get; private set; }
        public Slot442StickyConfig StickyConfig { get; private set; }
        public Slot442CheatsConfig CheatsConfig { get; private set; }
        public Slot442FakeReelsConfig FakeReelsConfig { get; set; }
        public Slot442AnimationsConfig AnimationsConfig { get; set; }
     
        public void Load(JObject json)
        {
            // Each read also passes ReadObject a factory that builds a new, default-constructed
            // section of the matching type.
            Icons = json.ReadObject("IconsConfig", () => new Slot442IconsConfig());
            ParamsConfig = json.ReadObject("ParamsConfig", () => new Slot442ParamsConfig());
            SwitcherConfig = json.ReadObject("SwitcherConfig", () => new Slot442SwitcherConfig());
            StackedReelsFeatureConfig = json.ReadObject("StackedReelsFeatureConfig", () => new Slot442StackedReelsFeatureConfig());
			StickyConfig = json.ReadObject("StickyConfig", () => new Slot442StickyConfig());
            CheatsConfig = json.ReadObject("CheatsConfig", () => new Slot442CheatsConfig());
            FakeReelsConfig = json.ReadObject("FakeReelsConfig", () => new Slot442FakeReelsConfig());
            AnimationsConfig = json.ReadObject("AnimationsConfig", () => new Slot442AnimationsConfig());
        }
    }
}
