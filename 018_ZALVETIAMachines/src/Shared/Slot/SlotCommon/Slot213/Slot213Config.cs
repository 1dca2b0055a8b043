/*
 * Slot213Config is filled by Load from a JSON object. Numbers get literal defaults, while factory
 * methods supply default collections and the regular sub-config when keys are absent. Each factory
 * builds a new instance per call, so separate loads do not share a default collection.
 * Slot213RegularConfig carries icon ids with property defaults, and its LowIcons list comes from
 * the factory default or from JSON.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213
{
    using System.Collections.Generic;
    using Machines.Slot.Config;
    using Machines.Slot.SlotCommon.Slot125.Config;
    using Machines.VideoSlot.NRE.Config.Config;
    using Newtonsoft.Json.Linq;
    using Shared.Slot.SlotCommon.Slot199;

    internal class Slot213Config : ICustomGameConfig, ITransformationConfig, IJackpotConfig
    {
        /// <summary>
        /// Usable before Load, but its LowIcons is null until Load replaces it with the JSON value
        /// or with GetDefaultRegularConfig's result.
        /// </summary>
        public Slot213RegularConfig Regular { get; private set; } = new Slot213RegularConfig();

        public IReadOnlyDictionary<int, int> TransformationIconsMapping { get; private set; }

        public IReadOnlyDictionary<int, int> TransformationIconsTypeMapping { get; private set; }

        public int[] ScatterIconIds { get; private set; }

        public int StaticIconHeight { get; private set; }

        public int JackpotShiftDuration { get; private set; }

        public int JackpotCountingDelta { get; private set; }

        public int RegularEngineIndex { get; private set; }

        public int ReelsCount { get; private set; }

        public int CorrectRockAppearPosition { get; private set; }

        public void Load(JObject json)
        {
            ReelsCount = JsonUtils.ReadInt(json, "reelsCount", 5);
            RegularEngineIndex = JsonUtils.ReadInt(json, "regularEngineIndex", 0);
            Regular = JsonUtils.ReadObject(json, "regular", GetDefaultRegularConfig);
            StaticIconHeight = JsonUtils.ReadInt(json, "staticIconHeight", 1);
            TransformationIconsMapping =
                JsonUtils.ReadObject(json, "transformationIconsMapping", GetTransformationDefaultMapping);
            TransformationIconsTypeMapping =
                JsonUtils.ReadObject(json, "transformationIconsType", GetTranfromationIconsTypeDefaultMapping);
            JackpotShiftDuration = JsonUtils.ReadInt(json, "jackpotShiftDuration", 250);
            JackpotCountingDelta = JsonUtils.ReadInt(json, "jackpotCountingDelta", 100);
            CorrectRockAppearPosition = JsonUtils.ReadInt(json, "correctRockAppearPosition", 50);
            ScatterIconIds = JsonUtils.ReadObject(json, "scatterIconIds", GetDefaultScatterIconIds);
        }

        private Slot213RegularConfig GetDefaultRegularConfig()
        {
            return new Slot213RegularConfig
            {
                LowIcons = new List<int> { 8, 9, 10, 11, 20 }
            };
        }

        /// <summary>
        /// By default every key from 0 to 4 maps to 1.
        /// </summary>
        private Dictionary<int, int> GetTransformationDefaultMapping()
        {
            return new Dictionary<int, int>
            {
                {0, 1 },
                {1, 1 },
                {2, 1 },
                {3, 1 },
                {4, 1 }
            };
        }

        /// <summary>
        /// By default only icon 13, the default RockIcon, has a type, and that type is 1.
        /// </summary>
        private Dictionary<int, int> GetTranfromationIconsTypeDefaultMapping()
        {
            return new Dictionary<int, int>
            {
                {13, 1}
            };
        }

        /// <summary>
        /// Default scatter ids 1, 16 and 19 equal the regular defaults ScatterIconId,
        /// RedTornadoIcon and WildIcon.
        /// </summary>
        private int[] GetDefaultScatterIconIds()
        {
            return new int[]
            {
                1, 16, 18, 19
            };
        }
    }

    internal class Slot213RegularConfig
    {
        public IList<int> LowIcons { get; set; }

        public int ScatterIconId { get; set; } = 1;

        public int RockIcon { get; set; } = 13;

        public int WildIcon { get; set; } = 19;

        public int RedTornadoIcon { get; set; } = 16;

        /// <summary>
        /// Several defaults share numbers: 16 for RedTornadoIcon, RockIconJackpot and
        /// DestroyRockState, and 15 for RockDeleteState and TransparentIcon. These roles are told
        /// apart by the property read, not by the id.
        /// </summary>
        public int RockIconJackpot { get; set; } = 16;

        public int RockDeleteState { get; set; } = 15;

        public int TransparentIcon { get; set; } = 15;

        public int ScatterWildIcon { get; set; } = 17;

        public int DestroyRockState { get; set; } = 16;
    }
}
