using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The communal (social) jackpots' bonus the server sends at the game's start: each jackpot's
    /// name with the coins it pays.
    /// </summary>
    public class CommunalJackpotsBonusMessage
    {
        public Dictionary<string, long> Bonuses { get; set; }
    }
}
