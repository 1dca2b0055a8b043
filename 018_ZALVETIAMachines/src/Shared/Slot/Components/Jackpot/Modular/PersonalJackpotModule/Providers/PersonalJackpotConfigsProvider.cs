/*
 * Turns the start answer's personal jackpot configs into a MaasJackpots. Its Jackpots dictionary
 * is a copy of the DTO's name-to-id entries.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers
{
    /// <summary>
    /// The start answer's personal jackpots as the machine's jackpots.
    /// </summary>
    public class PersonalJackpotConfigsProvider : IProvider<PersonalJackpotConfigsDto, MaasJackpots>
    {
        /// <summary>
        /// Builds a new model and fills it through Map, so both entry points give the same result.
        /// </summary>
        public MaasJackpots ConvertObject(PersonalJackpotConfigsDto obj)
        {
            var model = new MaasJackpots();
            Map(obj, model);
            return model;
        }

        public void Map(PersonalJackpotConfigsDto source, MaasJackpots target)
        {
            // Replaces the target's entries rather than merging into them, and copies them so
            // later changes to the DTO don't reach the model; a null DTO or dictionary gives an
            // empty one.
            target.Jackpots = new Dictionary<string, int>(source?.Jackpots ?? new Dictionary<string, int>());
        }
    }
}
