/*
 * Maps a WheelPrize to a Slot197PrizeItem, a state id and a RandomFeatureType, and maps a double
 * value to a jackpot state and jackpot id; it also exposes coins, mystery and free spins state
 * ids.
 */
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    interface IPrizeStateHelper
    {
        string CoinsStateId { get; }
        string MysteryStateId { get; }
        string FreeSpinsStateId { get; }

        Slot197PrizeItem GetItemValueFromPrize(WheelPrize prize);
        string GetStateFromPrize(WheelPrize prize);
        string GetJackpotState(double value);
        int GetJackpotIdByValue(double value);
        RandomFeatureType GetFeatureTypeForWheelPrize(WheelPrize prize);
    }
}
