using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model
{
    /// <summary>
    /// The personal jackpots' prize pools by the jackpot's name.
    /// </summary>
    public class PrizePoolsModel
    {
        public Dictionary<string, long> Pools { get; set; } = new Dictionary<string, long>();
    }
}
