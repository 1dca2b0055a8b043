using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The bets the server allows: each bet's value as its key, the last bet played and the max bet raise.
    /// </summary>
    public class MaasBetDto
    {
        public Dictionary<string, TypedBetDto> Bets { get; set; }

        public long LastBet { get; set; }

        public bool HigherMaxBet { get; set; }

        public long OriginalMaxBet { get; set; }
    }
}
