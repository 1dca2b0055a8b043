/*
 * Wheel data contract: current counter, total win as a long, and won jackpot id.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel
{
    public interface ISlot421WheelDataProvider
    {
        int GetCurrentCounter();
        long GetTotalWin();
        int GetWonJackpotId();
    }
}
