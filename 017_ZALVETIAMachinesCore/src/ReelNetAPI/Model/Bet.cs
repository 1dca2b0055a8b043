/*
 * Holds a bet's id, long value and index; as a struct it copies on assignment.
 */
namespace ZALVETIA.Machines.Core.ReelNetAPI.Model
{
    public struct Bet
    {
        public int Id;

        public long Value;

        public int BetIndex;
    }
}
