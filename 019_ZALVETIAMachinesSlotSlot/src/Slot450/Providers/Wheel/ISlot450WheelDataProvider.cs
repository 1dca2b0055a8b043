/*
 * Wheel result data: total win as a long, won jackpot id, frames count and free-spins count.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel
{
    public interface ISlot450WheelDataProvider
    {
        long GetTotalWin();
        int GetWonJackpotId();
        int GetFramesCount();
        int GetFreeSpinsCount();
    }
}
