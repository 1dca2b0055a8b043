using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model
{
    /// <summary>
    /// The personal jackpots a route won.
    /// </summary>
    public class PersonalJackpotModel
    {
        public List<PersonalJackpotReward> RewardData { get; set; } = new List<PersonalJackpotReward>();
    }
}
