using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.Config.FreeGames;
using ReelsEngine.BaseGame.Config.ScatterGameSelector;
using ReelsEngine.BaseGame.Config.Symbols;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Config
{
    /// <summary>
    /// Root of the Slot174 settings. Slot174SlotParams and Slot174IconReplaceRule read the
    /// RandomWild and Jackpot sections.
    /// </summary>
    internal class Slot174Config
    {
        public RegularScatterConfig RegularScatter { get; set; }
        public FreeSpinConfig FreeSpins { get; set; }
        public Slot174RandomWild RandomWild { get; set; }
        public Slot174Jackpot Jackpot { get; set; }
    }
}
