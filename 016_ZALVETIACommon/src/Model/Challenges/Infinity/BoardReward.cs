/*
 * Builds board rewards on top of InfinityReward, with each subclass filling the shared fields from
 * a different source. The two merged variants combine an existing board reward with a total
 * reward. The finish, board and infinity variants take bar points from the first reward entry
 * whose sku id is 174 and convert its JSON data to BarSkuData.
 */
using Evtero.Ext;
using Newtonsoft.Json.Linq;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.InfinityChallenge;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.API.Model.SkuData;
using System.Linq;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Data for infinity challenge board progress reward
    /// </summary>
    public class BoardReward : InfinityReward
    {
        public string BadgeUrl { get; protected set; }
        public int SkipCardsCount { get; protected set; }
    }

    /// <summary>
    /// Challenge location reward
    /// </summary>
    public class FinishBoardReward : BoardReward
    {
        /// <summary>
        /// Uses the large badge URL; if Urls is missing the badge stays null.
        /// </summary>
        public FinishBoardReward(FinishInfo rewardInfo)
        {
            BadgeUrl = rewardInfo.Urls?.BadgeUrlLarge;
            SkipCardsCount = rewardInfo.SkipCardCount;
            Coins = rewardInfo.Coins;
            PackageId = rewardInfo.PackageId;
            // Null when the response has no ticket option result; otherwise ToPackage converts it.
            TicketPackage = rewardInfo.TicketOptionResult?.ToPackage();
            // If no entry has sku id 174, or the entry has no data, the result is null. The cast
            // throws InvalidCastException if the data is not a JObject.
            BarPointsData = ((JObject)rewardInfo?.Rewards?.FirstOrDefault(s => (int)s.skuId == 174)?.data)?.ToObject<BarSkuData>();
        }
    }

    public class MergedInfinityBoardReward : BoardReward
    {
        /// <summary>
        /// Keeps the badge and skip cards from reward and adds the coins, so 500 plus 1500 gives
        /// 2000. The ticket package, its id and the joker chest always come from totalReward.
        /// </summary>
        public MergedInfinityBoardReward(BoardReward reward, InfinityReward totalReward)
        {
            BadgeUrl = reward.BadgeUrl;
            SkipCardsCount = reward.SkipCardsCount;
            Coins = reward.Coins + totalReward.Coins;
            PackageId = reward.PackageId != 0 ? reward.PackageId : totalReward.PackageId;
            // Uses the same PackageId test as the line above, so the package id and the chest
            // always come from the same source: reward when its PackageId is non-zero, otherwise
            // totalReward.
            ChestInfo = reward.PackageId != 0 ? reward.ChestInfo : totalReward.ChestInfo;
            TicketPackageId = totalReward.TicketPackageId;
            TicketPackage = totalReward.TicketPackage;
            JokerChest = totalReward.JokerChest;
        }
    }

    public class MergedLornetraGameBoardReward : BoardReward
    {
        /// <summary>
        /// Works like the infinity merge, except that Coins come from reward alone and
        /// totalReward.Coins is ignored.
        /// </summary>
        public MergedLornetraGameBoardReward(BoardReward reward, InfinityReward totalReward)
        {
            BadgeUrl = reward.BadgeUrl;
            SkipCardsCount = reward.SkipCardsCount;
            Coins = reward.Coins;
            PackageId = reward.PackageId != 0 ? reward.PackageId : totalReward.PackageId;
            ChestInfo = reward.PackageId != 0 ? reward.ChestInfo : totalReward.ChestInfo;
            TicketPackageId = totalReward.TicketPackageId;
            TicketPackage = totalReward.TicketPackage;
            JokerChest = totalReward.JokerChest;
        }
    }

    /// <summary>
    /// Board progress reward
    /// </summary>
    public class BoardRewardInfo : BoardReward
    {
        /// <summary>
        /// Uses the medium badge URL, and coins and package ids default to 0 when absent.
        /// TicketPackage and ChestInfo are not set here, so BenefitType reads Unknown until a
        /// caller assigns one of them.
        /// </summary>
        public BoardRewardInfo(BoardRewardInfoResponse rewardInfo)
        {
            BadgeUrl = rewardInfo.Urls?.BadgeUrlMedium;
            SkipCardsCount = rewardInfo.SkipCardsCount;
            Coins = rewardInfo?.Coins ?? 0;
            PackageId = rewardInfo?.CollectiblePackageId ?? 0;
            TicketPackageId = rewardInfo?.TicketPackageId ?? 0;
            JokerChest = rewardInfo.JokerChestReward;
            BarPointsData = ((JObject)rewardInfo.Rewards?.FirstOrDefault(s => (int)s.skuId == 174)?.data)?.ToObject<BarSkuData>();
        }
    }

    /// <summary>
    /// Challenge board reward
    /// </summary>
    public class InfinityRewardInfo : InfinityReward
    {
        /// <summary>
        /// Every value copes with a null response, giving zeros, false and null bar data. This is
        /// the only constructor in this file that sets AccumulatedCoinReward.
        /// </summary>
        public InfinityRewardInfo(RewardInfoResponse rewardInfo)
        {
            Coins = rewardInfo?.Coins ?? 0;
            PackageId = rewardInfo?.CollectiblePackageId ?? 0;
            TicketPackageId = rewardInfo?.TicketPackageId ?? 0;
            AccumulatedCoinReward = rewardInfo?.AccumulatedCoinReward ?? 0;
            JokerChest = rewardInfo?.JokerChestReward ?? false;
            BarPointsData = ((JObject)rewardInfo?.Rewards?.FirstOrDefault(s => (int)s.skuId == 174)?.data)?.ToObject<BarSkuData>();
        }
    }
}
