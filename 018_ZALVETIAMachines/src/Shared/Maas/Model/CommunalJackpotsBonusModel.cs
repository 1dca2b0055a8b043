using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// The communal jackpots' bonus: each jackpot's name with the coins it pays.
    /// </summary>
    public class CommunalJackpotsBonusModel
    {
        public Dictionary<string, long> Bonuses { get; set; } = new Dictionary<string, long>();
    }
}
