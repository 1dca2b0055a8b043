/*
 * Extends the Slot166 jackpot helper so eligibility bets from a jackpot update can be stored once,
 * as longs.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Events.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot166.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot170.Jackpot
{
    internal class Slot170JackpotHelper : Slot166JackpotHelper
    {
        public Slot170JackpotHelper(int jackpotsCount) : base(jackpotsCount, jackpotsCount)
        {
        }

        public bool TrySetEligibilityData(JackpotUpdateEvent message)
        {
            // Leaves stored bets unchanged and returns false if some already exist or the message
            // has none, so the first non-empty list is kept.
            if (_eligibilityBets.Any() || !message.EligibilityBets.Any()) {
                return false;
            }

            _eligibilityBets = message.EligibilityBets.Select(i => (long) i).ToArray();
            return true;
        }
    }
}
