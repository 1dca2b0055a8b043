using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Data.Calculator
{
    /// <summary>The free spins a machine's free spins popup shows for a spin (a machine registers its own count).</summary>
    public interface IFreeSpinQuantityCalculator
    {
        int GetFreeSpinsCount(SpinResponse response);
    }
}
