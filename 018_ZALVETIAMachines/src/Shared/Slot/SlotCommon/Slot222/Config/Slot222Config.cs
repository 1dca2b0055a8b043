/*
 * Slot222Config is filled from a JSON object by Load and is handed out through the several config
 * interfaces it implements. Only JackieJackpotId (default 36) and BonusWheelConfig (a new
 * WheelConfig) are given fallbacks. The other keys are read with no default supplied, so their
 * result for a missing key depends on JsonUtils.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config
{
    using System.Collections.Generic;
    using Machines.Slot.Components.LandingAnimator;
    using Machines.Slot.Config;
    using Machines.VideoSlot.NRE.Config.Config;
    using Newtonsoft.Json.Linq;
    using Slot218;
    using Wheel;

    public class Slot222Config : ICustomGameConfig, ILandingIconsConfig, ISlot222AnticipationMaxIconForWinConfig, ISlot222ReplaceableIcons,
                                 ISlot222JackpotValues, ISlot222JackieJackpot
    {
        public IList<int> Scatter { get; private set; }

        public int JackieJackpotId { get; private set; }

        public IList<int> AnticipationMaxIconForWin { get; private set; }

        public IList<int> ReplaceableIconIds { get; private set; }

        public IList<int> LowIconIds { get; private set; }

        public IList<int> WheelStartSectorList { get; private set; }

        public IList<int> FlyingIconIds { get; private set; }

        /// <summary>
        /// The only property with a public setter, so it can be replaced after Load.
        /// </summary>
        public IDictionary<JackpotTypes, int> JackpotValueDictionary { get; set; }

        public WheelConfig BonusWheelConfig { get; private set; }

        public IDictionary<LandingIconType, IList<int>> LandingIcons { get; private set; }

        public void Load(JObject json)
        {
            // Keys are read as LandingIconType values, each paired with a list of icon ids.
            LandingIcons = JsonUtils.ReadDictionary<LandingIconType, IList<int>>(json, "LandingIcons");
            Scatter = JsonUtils.ReadArray<int>(json, "Scatter");
            JackieJackpotId = JsonUtils.ReadInt(json, "JackieJackpotId", 36);
            AnticipationMaxIconForWin = JsonUtils.ReadArray<int>(json, "AnticipationMaxIconForWin");
            ReplaceableIconIds = JsonUtils.ReadArray<int>(json, "ReplaceableIconIds");
            LowIconIds = JsonUtils.ReadArray<int>(json, "LowIconIds");
            WheelStartSectorList = JsonUtils.ReadArray<int>(json, "WheelStartSectorList");
            FlyingIconIds = JsonUtils.ReadArray<int>(json, "FlyingIconIds");
            JackpotValueDictionary = JsonUtils.ReadDictionary<JackpotTypes, int>(json, "JackpotValueDictionary");
            // The lambda creates a separate WheelConfig for each load.
            BonusWheelConfig = JsonUtils.ReadObject(json, "BonusWheelConfig", () => new WheelConfig());
        }
    }
}
