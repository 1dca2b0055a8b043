using Newtonsoft.Json.Linq;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.Config.FreeGames;
using ReelsEngine.BaseGame.Config.ScatterGameSelector;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Config
{
    /// <summary>
    /// Root of the Slot174 settings. Slot174SlotParams and Slot174IconReplaceRule read the
    /// RandomWild and Jackpot sections.
    /// </summary>
    internal class Slot174Config : ICustomGameConfig
    {
        public RegularScatterConfig RegularScatter { get; set; }
        public FreeSpinConfig FreeSpins { get; set; }
        public Slot174RandomWild RandomWild { get; set; }
        public Slot174Jackpot Jackpot { get; set; }

        /// <summary>Each section under its property's name (camel case; invented, as no file names the keys), empty when absent.</summary>
        public void Load(JObject json)
        {
            RegularScatter = json["regularScatter"]?.ToObject<RegularScatterConfig>() ?? new RegularScatterConfig();
            FreeSpins = json["freeSpins"]?.ToObject<FreeSpinConfig>() ?? new FreeSpinConfig();
            RandomWild = json["randomWild"]?.ToObject<Slot174RandomWild>() ?? new Slot174RandomWild();
            Jackpot = json["jackpot"]?.ToObject<Slot174Jackpot>() ?? new Slot174Jackpot();
        }
    }
}
