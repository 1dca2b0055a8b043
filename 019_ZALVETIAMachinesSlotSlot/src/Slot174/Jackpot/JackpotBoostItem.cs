using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Jackpot
{
    /// <summary>
    /// The value of a response's JACKPOT_BOOST feature (the jackpot panel is its reader): the jackpot the
    /// collected wilds reached, the boost level the server holds and, a group a level, the jackpots' bet multipliers.
    /// </summary>
    public class JackpotBoostItem
    {
        public int jackpotId;

        public int currentBoostLevel;

        public List<JackpotBoostGroup> jackpotBoostGroups;
    }

    /// <summary>One boost level's multipliers of the total bet, one a jackpot in the panel's order.</summary>
    public class JackpotBoostGroup
    {
        public List<double> jackpotBoostMultipliers;
    }
}
