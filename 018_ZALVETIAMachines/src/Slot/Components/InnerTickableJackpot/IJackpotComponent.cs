using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Components.InnerTickableJackpot
{
    /// <summary>
    /// A slot's panel of inner jackpots that tick up as the slot is played: their values, multipliers
    /// and resets.
    /// </summary>
    public interface IJackpotComponent
    {
        void UpdateJackpotToMax();

        long GetJackpotValue(int index);

        void SetActive(bool isActive);

        Dictionary<int, double> GetMultipliers();

        void ResetJackpotManually(int index);
    }
}
