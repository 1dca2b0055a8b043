/*
 * Coin settings: a scene holder name, a coin icon id, and icon ids 29 and 30 mapped to the jackpot
 * names "mini" and "minor".
 */
using System.Collections.Generic;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450CoinsConfig
    {
        public string CoinsHolder { get; set; }
        public int CoinId { get; set; }
        public List<int> JackpotCoinIds = new(){29,30};

        public Dictionary<int, string> IconsIdToJackpotMapping { get; set; } = new()
        {
            { 29, "mini" },
            { 30, "minor" }
        };
    }
}
