using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers
{
    /// <summary>
    /// The personal jackpots a route's answer won as the model keeps them (none when it names none).
    /// </summary>
    public class PersonalJackpotProvider : IProvider<PersonalJackpotDto, PersonalJackpotModel>
    {
        public PersonalJackpotModel ConvertObject(PersonalJackpotDto obj)
        {
            var model = new PersonalJackpotModel();
            Map(obj, model);
            return model;
        }

        public void Map(PersonalJackpotDto source, PersonalJackpotModel target)
        {
            target.RewardData = new List<PersonalJackpotReward>(source?.RewardData ?? new List<PersonalJackpotReward>());
        }
    }
}
