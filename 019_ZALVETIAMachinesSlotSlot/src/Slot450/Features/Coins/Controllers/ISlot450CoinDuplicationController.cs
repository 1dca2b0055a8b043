/*
 * Coin neighbour contract over Slot450CoinModel lists and available Point positions: one method
 * generates neighbours and returns nothing, the other returns a list of unique neighbours.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using Evtero;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers
{
    public interface ISlot450CoinDuplicationController
    {
        void GenerateNeighbours(List<Slot450CoinModel> startingNodes, List<Point> availablePositions);
        List<Slot450CoinModel> GetUniqueNeighbours(List<Slot450CoinModel> nodes, List<Point> availablePositions);
    }
}
