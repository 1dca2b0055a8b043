/*
 * Turns the start answer's prize pools into a PrizePoolsModel. The model holds its own copy of the
 * name-to-pool entries.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers
{
    /// <summary>
    /// The start answer's prize pools as the model keeps them.
    /// </summary>
    public class PersonalJackpotPrizePoolProvider : IProvider<PrizePoolsDto, PrizePoolsModel>
    {
        /// <summary>
        /// Fills a new model through Map, so a converted object and a mapped one match.
        /// </summary>
        public PrizePoolsModel ConvertObject(PrizePoolsDto obj)
        {
            var model = new PrizePoolsModel();
            Map(obj, model);
            return model;
        }

        public void Map(PrizePoolsDto source, PrizePoolsModel target)
        {
            // Copies rather than shares the DTO's dictionary and replaces any pools the target
            // held; a null DTO or Pools gives an empty dictionary, never null.
            target.Pools = new Dictionary<string, long>(source?.Pools ?? new Dictionary<string, long>());
        }
    }
}
