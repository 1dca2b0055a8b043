/*
 * Plain data for one scatter entry: spin counts, multipliers and a bonus flag, all zero or false
 * until set.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class ScatterInfo
    {
        public double ProgressiveMultiplier;

        public int Id;

        public int FreeSpinsMultiplier;

        public int FreeSpinCount;

        public int ReSpinCount;

        public bool Bonus;

        public int BetMultiplier;
    }
}
