/*
 * Base reward data shared by board and challenge rewards: coins, package ids, chest, ticket
 * package, bar points and a joker chest flag. BenefitType is worked out from whether a ticket or a
 * chest is present.
 */
using Evtero.Ext;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.API.Model.SkuData;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    public class InfinityReward
    {
        public double Coins { get; protected set; }
        public double AccumulatedCoinReward { get; set; }

        public int PackageId { get; protected set; }
        public long TicketPackageId { get; protected set; }
        /// <summary>
        /// 0 when no ChestInfo is set.
        /// </summary>
        public int ChestType => ChestInfo?.TypeId ?? 0;
        public ChestInfo ChestInfo { get; set; }
        public Package TicketPackage { get; set; }
        public BarSkuData BarPointsData { get; protected set; }
        public bool JokerChest { get; set; }

        public BenefitType BenefitType
        {
            get
            {
                // A ticket wins over a chest: with both a TicketPackage and ChestType 3, the
                // result is Ticket.
                if (TicketPackage != null)
                {
                    return BenefitType.Ticket;
                }
                
                // Collectible needs a non-zero chest type; with neither a ticket nor a chest the
                // result is Unknown.
                if (ChestType != 0)
                {
                    return BenefitType.Collectible;
                }

                return BenefitType.Unknown;
            }
        }
    }
}
