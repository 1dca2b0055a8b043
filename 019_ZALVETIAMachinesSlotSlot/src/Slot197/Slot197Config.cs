using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    /// <summary>
    /// The machine's settings read from its custom config, each with its default where the key is absent (the keys
    /// and defaults are invented: no file gives them; durations in milliseconds).
    /// </summary>
    internal class Slot197Config : ICustomGameConfig
    {
        /// <summary>The chance in a hundred that a spin with a won prize shows the lucky animation.</summary>
        public int LuckyProbability { get; private set; }

        public IAutoPlayGameConfig AutoPlayGame { get; private set; } = new Slot197AutoPlayGameConfig();

        public int PrizeMoveDuration { get; private set; }

        public int PrizeAnimDuration { get; private set; }

        public int ScoopsPrepareAnimDuration { get; private set; }

        public int ScoopsWinAnimationDuration { get; private set; }

        public int IconFallDuration { get; private set; }

        public void Load(JObject json)
        {
            LuckyProbability = JsonUtils.ReadInt(json, "luckyProbability", 30);
            PrizeMoveDuration = JsonUtils.ReadInt(json, "prizeMoveDuration", 200);
            PrizeAnimDuration = JsonUtils.ReadInt(json, "prizeAnimDuration", 1000);
            ScoopsPrepareAnimDuration = JsonUtils.ReadInt(json, "scoopsPrepareAnimDuration", 500);
            ScoopsWinAnimationDuration = JsonUtils.ReadInt(json, "scoopsWinAnimationDuration", 1500);
            IconFallDuration = JsonUtils.ReadInt(json, "iconFallDuration", 300);
            AutoPlayGame = json["autoPlayGame"]?.ToObject<Slot197AutoPlayGameConfig>() ?? AutoPlayGame;
        }
    }
}
