/*
 * Pairs a minimum bet with a chest package and orders such pairs by MinBet alone, so sorting a
 * list of them runs from the lowest bet up.
 */
using System;
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.UI.Model.Collectibles.Models
{
    public class UpgradeButtonBetModel : IComparable<UpgradeButtonBetModel>
    {
        public long MinBet { get; set; }

        /// <summary>
        /// MaxBet is not set by the constructor and stays 0 until a caller assigns it.
        /// </summary>
        public long MaxBet { get; set; }

        public ChestInfo Package { get; set; }

        public UpgradeButtonBetModel(long minBet, ChestInfo package)
        {
            MinBet = minBet;
            Package = package;
        }

        public int CompareTo(UpgradeButtonBetModel other)
        {
            if (this == other)
            {
                return 0;
            }

            // A null other sorts before any instance.
            if (other == null)
            {
                return 1;
            }

            return MinBet.CompareTo(other.MinBet);
        }
    }
}
