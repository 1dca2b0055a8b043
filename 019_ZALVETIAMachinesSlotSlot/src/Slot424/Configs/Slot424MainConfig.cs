/*
 * Gathers the game's config sections behind ICustomGameConfig and fills them from one JSON object.
 * Each property starts with a default instance. Load swaps in whole sections read from JSON, then
 * overwrites the landing icon table and several re-spin tables from their own top-level keys.
 * SwitcherConfig is never touched by Load and keeps its built-in entries.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.Precog;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424MainConfig : ICustomGameConfig
    {
        public Slot424IconsConfig IconsConfig { get; private set; } = new Slot424IconsConfig();
        public Slot424DefaultReSpinsConfig ReSpinsConfig { get; private set; } = new Slot424DefaultReSpinsConfig();
        public DefaultParamsConfig ParamsConfig { get; private set; } = new DefaultParamsConfig();
        public Slot424AnticipationConfig AnticipationConfig { get; private set; } = new Slot424AnticipationConfig();
        public Slot424SwitcherConfig SwitcherConfig { get; private set; } = new Slot424SwitcherConfig();
        public Slot424JackpotsConfig JackpotsConfig { get; private set; } = new Slot424JackpotsConfig();
        public Slot424LandingIconsConfig LandingIconsConfig { get; private set; } = new Slot424LandingIconsConfig();
        public IPrecogConfig PrecogConfig { get; private set; } = new Slot424PrcogConfig();

        public void Load(JObject json)
        {
            ParamsConfig = json.ReadObject(nameof(ParamsConfig), () => new DefaultParamsConfig());
            IconsConfig = json.ReadObject(nameof(IconsConfig), () => new Slot424IconsConfig());
            // ReSpinsConfig must be read before the lines below. Reading it afterwards would
            // replace the object and drop the separately read tables.
            ReSpinsConfig = json.ReadObject(nameof(ReSpinsConfig), () => new Slot424DefaultReSpinsConfig());
            // The section keys don't all follow the property names. Anticipation and jackpots use
            // "anticipation" and "jackpotsConfig".
            AnticipationConfig = json.ReadObject("anticipation", () => new Slot424AnticipationConfig());
            JackpotsConfig = json.ReadObject("jackpotsConfig", () => new Slot424JackpotsConfig());
            PrecogConfig = json.ReadObject("PrecogConfig", () => new Slot424PrcogConfig());

            // LandingIconsConfig itself is not reread. Only its dictionary is replaced on the
            // existing instance.
            LandingIconsConfig.LandingIcons = json.ReadDictionary<LandingIconType, System.Collections.Generic.IList<int>>("LandingIcons");
            ReSpinsConfig.EngineToConfigMapping = json.ReadDictionary<int, int>("EngineToConfigMapping");
            ReSpinsConfig.BlankIconsMapping = json.ReadDictionary<int, int>("BlankIconsMapping");
            ReSpinsConfig.StickyIconsMapping = json.ReadDictionary<int, System.Collections.Generic.IList<int>>("StickyIconsMapping");
            ReSpinsConfig.EngineIconMapping = json.ReadDictionary<int, System.Collections.Generic.IList<int>>("EngineIconMapping");
            ReSpinsConfig.PossibleEngineRequests = json.ReadArray<int>("PossibleEngineRequests");
            ReSpinsConfig.RangeStarts = json.ReadArray<int>("RangeStarts");
            ReSpinsConfig.RangeEnds = json.ReadArray<int>("RangeEnds");
            ReSpinsConfig.EngineSizeByIcon = json.ReadDictionary<int, int>("EngineSizeByIcon");
        }
    }
}
