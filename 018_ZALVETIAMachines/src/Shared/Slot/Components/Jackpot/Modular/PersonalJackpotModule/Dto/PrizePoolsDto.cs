using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto
{
    /// <summary>
    /// The personal jackpots' prize pools by the jackpot's name, as the start answer sends them.
    /// </summary>
    public class PrizePoolsDto
    {
        public Dictionary<string, long> Pools { get; set; }
    }
}
