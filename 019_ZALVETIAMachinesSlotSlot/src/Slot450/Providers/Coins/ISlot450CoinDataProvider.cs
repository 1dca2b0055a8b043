/*
 * Looks up coin data for one icon id at one grid position.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins
{
    public interface ISlot450CoinDataProvider
    {
        Slot450CoinDataModel GetCoinData(int iconId, Point position);
    }
}
