/*
 * Maps server coin replacement DTOs to models, keeping the input order and converting each
 * position to a Point with SlotHelpers.ConvertToPoint.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins
{
    public class Slot450CoinReplacementsProvider : ISlot450CoinReplacementsProvider
    {
        public List<Slot450CoinReplacementModel> Convert(List<Slot450CoinReplacement> replacementResponse)
        {
            // An empty list gives an empty result, and a null list makes Select throw
            // ArgumentNullException.
            return replacementResponse
                .Select(x => new Slot450CoinReplacementModel()
                {
                    Position = SlotHelpers.ConvertToPoint(x.Position),
                    FromIconId = x.Replacement.From,
                    ToIconId = x.Replacement.To,
                }).ToList();
        }
    }
}
