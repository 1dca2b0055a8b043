using Newtonsoft.Json.Linq;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.Config.FreeGames;
using ReelsEngine.BaseGame.Config.ScatterGameSelector;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Config
{
    /// <summary>
    /// Root of the Slot174 settings. Slot174SlotParams and Slot174IconReplaceRule read the
    /// RandomWild and Jackpot sections; its jackpot panel's shift and counting step are 125's.
    /// </summary>
    internal class Slot174Config : Slot125JackpotConfig
    {
        public RegularScatterConfig RegularScatter { get; set; } = new RegularScatterConfig();
        public FreeSpinConfig FreeSpins { get; set; } = new FreeSpinConfig();
        public Slot174RandomWild RandomWild { get; set; } = new Slot174RandomWild();
        public Slot174Jackpot Jackpot { get; set; } = new Slot174Jackpot();

        /// <summary>Each section under its property's name (camel case; invented, as no file names the keys), empty when absent.</summary>
        public override void Load(JObject json)
        {
            base.Load(json);
            RegularScatter = json["regularScatter"]?.ToObject<RegularScatterConfig>() ?? new RegularScatterConfig();
            FreeSpins = json["freeSpins"]?.ToObject<FreeSpinConfig>() ?? new FreeSpinConfig();
            RandomWild = json["randomWild"]?.ToObject<Slot174RandomWild>() ?? new Slot174RandomWild();
            Jackpot = json["jackpot"]?.ToObject<Slot174Jackpot>() ?? new Slot174Jackpot();
        }
    }
}
