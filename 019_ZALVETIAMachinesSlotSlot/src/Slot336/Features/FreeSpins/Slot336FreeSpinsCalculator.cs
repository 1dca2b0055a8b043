using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data.Calculator;

namespace ZALVETIA.Machines.Slot.Slot.Slot336.Features.FreeSpins
{
    /// <summary>
    /// Machine 336's free spins count, which 421 takes for its popups (no file holds 336's folder; 421's
    /// free spins module uses it): the free spins still to play, the total less those played (a reading).
    /// </summary>
    public class Slot336FreeSpinsCalculator : IFreeSpinQuantityCalculator
    {
        public int GetFreeSpinsCount(SpinResponse response) => response.TotalFreeSpins - response.CurrentFreeSpins;
    }
}
