namespace ZALVETIA.Machines.Slot.Slot.Slot166.Jackpot
{
    /// <summary>
    /// Machine 166's jackpot helper, as machine 170's derives it (no file holds machine 166's own classes): the
    /// jackpots it shows, how many of them a bet can make eligible, and the bets that do, none until one is stored.
    /// </summary>
    internal class Slot166JackpotHelper
    {
        protected readonly int _jackpotsCount;
        protected readonly int _eligibleJackpotsCount;
        protected long[] _eligibilityBets = new long[0];

        public Slot166JackpotHelper(int jackpotsCount, int eligibleJackpotsCount)
        {
            _jackpotsCount = jackpotsCount;
            _eligibleJackpotsCount = eligibleJackpotsCount;
        }
    }
}
