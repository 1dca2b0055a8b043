using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Common.Denomination
{
    /// <summary>
    /// The denominations of a slot (163, 164) as its responses tell them: the bet ids of the response's denomination
    /// feature, in its order, are the tiers 1 to the count the machine has; a response played at one of them (its bet's
    /// id) was played at its tier (a reading of its callers: 163's chests are active at their progressive's tier, 164's
    /// upgrade steps through the tiers of its sorted bets).
    /// </summary>
    public class DenominationHelper : IDenominationHelper
    {
        private readonly int _denominationsCount;

        public DenominationHelper(int denominationsCount)
        {
            _denominationsCount = denominationsCount;
        }

        public int UndefinedDenomination => 0;

        public int GetLastDenomination(SpinResponse response)
        {
            if (response == null || !IsDenominationFeatureActive(response))
            {
                return UndefinedDenomination;
            }

            var tier = GetDenominationBetIds(response).IndexOf(response.Bet.Id) + 1;
            return tier > _denominationsCount ? UndefinedDenomination : tier;
        }

        /// <summary>Whether the response was played with denominations: it tells their bets.</summary>
        protected virtual bool IsDenominationFeatureActive(SpinResponse result)
        {
            return GetDenominationBetIds(result).Count > 0;
        }

        private static List<int> GetDenominationBetIds(SpinResponse response)
        {
            return response.GetDenominationFeature();
        }
    }
}
