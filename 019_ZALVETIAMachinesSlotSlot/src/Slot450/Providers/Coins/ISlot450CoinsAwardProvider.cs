/*
 * Converts a list of Slot450CoinsAward DTOs from the API into a list of Slot450CoinsAwardModel.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins
{
    public interface ISlot450CoinsAwardProvider
    {
        List<Slot450CoinsAwardModel> Convert(List<Slot450CoinsAward> coins);
    }
}
