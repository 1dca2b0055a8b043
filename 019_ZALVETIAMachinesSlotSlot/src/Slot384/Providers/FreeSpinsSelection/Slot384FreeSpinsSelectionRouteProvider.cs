/*
 * Turns the free-spin mode selection response into the spin model. It sets the chosen mode id,
 * copies the won spin count into the current, total and new counts, and sets IsAnyFreeSpins.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpinsSelection
{
    public class Slot384FreeSpinsSelectionRouteProvider : IProvider<Slot384MaasSelectFreeSpinModeResponse, Slot384MaasSpinModel>
    {
        public Slot384MaasSpinModel ConvertObject(Slot384MaasSelectFreeSpinModeResponse obj)
        {
            var result = new Slot384MaasSpinModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot384MaasSelectFreeSpinModeResponse source, Slot384MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.FreeSpinMode = source.FreeSpinSelectionReward.FreeSpinsModeId;
            // With 10 spins won, all three counts become 10, and the spin response provider then
            // flags the free-spin run as beginning.
            target.CurrentFreeSpinCount = source.FreeSpinSelectionReward?.FreeSpinsWon ?? 0;
            target.TotalFreeSpinCount = source.FreeSpinSelectionReward?.FreeSpinsWon ?? 0;
            target.NewFreeSpinCount = source.FreeSpinSelectionReward?.FreeSpinsWon ?? 0;
            target.IsAnyFreeSpins = true;
        }
    }
}
