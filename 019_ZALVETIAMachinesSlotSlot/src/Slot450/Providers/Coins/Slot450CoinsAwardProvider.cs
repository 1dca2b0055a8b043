/*
 * Turns the spin's coin award DTOs into models, one per award in input order, with each award's
 * positions converted to Points.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins
{
    public class Slot450CoinsAwardProvider : ISlot450CoinsAwardProvider
    {
        public List<Slot450CoinsAwardModel> Convert(List<Slot450CoinsAward> coins)
        {
            var awards = new List<Slot450CoinsAwardModel>();

            foreach (var award in coins)
            {
                // GroupId is the award's index as found by IndexOf, so the third award gets 2. An
                // element equal to an earlier one gets that earlier element's index.
                awards.Add(new Slot450CoinsAwardModel
                {
                    GroupId = coins.IndexOf(award),
                    Multiplier = award.Multiplier,
                    Positions = award.Positions
                        .Select(SlotHelpers.ConvertToPoint)
                        .ToList()
                });
            }

            return awards;
        }
    }
}
