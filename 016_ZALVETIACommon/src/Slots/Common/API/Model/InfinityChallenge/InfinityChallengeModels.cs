using System.Collections.Generic;
using Melretix.Payments.Models.Batch;
using Slots.Common.API.Model.LotteryTickets;

namespace Slots.Common.API.Model.InfinityChallenge
{
    /// <summary>
    /// An infinity challenge game as the server describes it: its locations, each with its boards.
    /// </summary>
    public class InfinityChallengeGames
    {
        public int Id { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Seconds left until the game ends.
        /// </summary>
        public long RemainingTime { get; set; }

        public int AssetsId { get; set; }

        public IList<LocationInfo> Locations { get; set; } = new List<LocationInfo>();
    }

    public class LocationInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IList<BoardInfo> Boards { get; set; } = new List<BoardInfo>();
    }

    public class BoardInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int SpotCount { get; set; }

        public int SegmentCount { get; set; }

        public IList<SpotInfo> Spots { get; set; } = new List<SpotInfo>();
    }

    /// <summary>
    /// A spot of a board and the benefit standing on it (a ticket package, a chest, coins...).
    /// </summary>
    public class SpotInfo
    {
        public int SpotId { get; set; }

        public object BenefitInfo { get; set; }
    }

    /// <summary>
    /// The user's progress in a game: each location's, and the rewards collected so far.
    /// </summary>
    public class InfinityChallengeGamesProgressResponse
    {
        public int Round { get; set; }

        public IList<LocationProgressInfoResponse> Locations { get; set; } = new List<LocationProgressInfoResponse>();

        public NotificationMessage StepNotification { get; set; }

        public RewardInfoResponse TotalRewardInfo { get; set; }
    }

    public class LocationProgressInfoResponse
    {
        public int Id { get; set; }

        public string Status { get; set; }

        public SkipCardsInfo SkipCard { get; set; }

        public IList<BoardProgressInfoResponse> Boards { get; set; } = new List<BoardProgressInfoResponse>();
    }

    public class BoardProgressInfoResponse
    {
        public int Id { get; set; }

        public int SpotId { get; set; }

        public string Option { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// What the spot the user stands on holds (a mission, a reward).
        /// </summary>
        public object Info { get; set; }

        public bool NotFirstRoll { get; set; }

        public BoardRewardInfoResponse RewardInfo { get; set; }
    }

    /// <summary>
    /// The skip cards the user holds in a location.
    /// </summary>
    public class SkipCardsInfo
    {
        public int CardCount { get; set; }
    }

    /// <summary>
    /// A mission a spot gives: reach Value in the game named, Progress so far.
    /// </summary>
    public class MissionInfo
    {
        public string Name { get; set; }

        public double Value { get; set; }

        public double Progress { get; set; }

        public int GameSubTypeId { get; set; }
    }

    /// <summary>
    /// How many players got as far as this step.
    /// </summary>
    public class NotificationMessage
    {
        public string Type { get; set; }

        public int StepCount { get; set; }

        public int Probability { get; set; }
    }

    public class InfinityChallengeSpinResponse
    {
        public int SpotId { get; set; }

        public int SegmentId { get; set; }

        public string Option { get; set; }

        public object Info { get; set; }

        public int[] Dices { get; set; }

        public NotificationMessage StepNotification { get; set; }
    }

    /// <summary>
    /// The addresses of a board's badge.
    /// </summary>
    public class BadgeUrls
    {
        public string BadgeUrlMedium { get; set; }

        public string BadgeUrlLarge { get; set; }
    }

    /// <summary>
    /// What a game's rewards come to: coins, a collectibles package, tickets, products.
    /// </summary>
    public class RewardInfoResponse
    {
        public double Coins { get; set; }

        public double AccumulatedCoinReward { get; set; }

        public int CollectiblePackageId { get; set; }

        public long TicketPackageId { get; set; }

        public bool JokerChestReward { get; set; }

        public IList<BundleItem> Rewards { get; set; }
    }

    /// <summary>
    /// What finishing a board gives.
    /// </summary>
    public class BoardRewardInfoResponse : RewardInfoResponse
    {
        public BadgeUrls Urls { get; set; }

        public int SkipCardsCount { get; set; }
    }

    /// <summary>
    /// What the last step of a board gave.
    /// </summary>
    public class FinishInfo
    {
        public BadgeUrls Urls { get; set; }

        public int SkipCardCount { get; set; }

        public double Coins { get; set; }

        public int PackageId { get; set; }

        public TicketOptionResult TicketOptionResult { get; set; }

        public IList<BundleItem> Rewards { get; set; }
    }

    public class InfinityChallengeSummaryResponse
    {
        public string GameType { get; set; }

        public int CompletedMissions { get; set; }

        public int RewardsCount { get; set; }

        public double TotalCoinsWon { get; set; }

        public IList<BoardCompletedInfo> BoardsCompleted { get; set; } = new List<BoardCompletedInfo>();
    }

    /// <summary>
    /// A board the user finished, how many times, and the packages it gave.
    /// </summary>
    public class BoardCompletedInfo
    {
        public int Id { get; set; }

        public int Count { get; set; }

        public int PackageId { get; set; }

        public long TicketPackageId { get; set; }
    }
}
