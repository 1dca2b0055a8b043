using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto
{
    /// <summary>
    /// The personal jackpots' ids by the jackpot's name, as the start answer sends them.
    /// </summary>
    public class PersonalJackpotConfigsDto
    {
        public Dictionary<string, int> Jackpots { get; set; }
    }
}
