/*
 * Converts the API's list of Slot450CoinReplacement DTOs into a list of
 * Slot450CoinReplacementModel.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins
{
    public interface ISlot450CoinReplacementsProvider
    {
        List<Slot450CoinReplacementModel> Convert(List<Slot450CoinReplacement> replacementResponse);
    }
}
