using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto
{
    /// <summary>
    /// The personal jackpots a route's answer says were won.
    /// </summary>
    public class PersonalJackpotDto
    {
        public List<PersonalJackpotReward> RewardData { get; set; }
    }
}
