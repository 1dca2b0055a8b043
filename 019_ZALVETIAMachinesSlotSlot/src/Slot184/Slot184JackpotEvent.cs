/*
 * Carries a won jackpot's id, which is one below the configured ids, and its prize pool.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot184
{
    internal class Slot184JackpotEvent
    {
        public int JackpotId;
        public double PrizePool;

        public Slot184JackpotEvent(int jackpotId, double prizePool)
        {
            JackpotId = jackpotId;
            PrizePool = prizePool;
        }
    }
}
