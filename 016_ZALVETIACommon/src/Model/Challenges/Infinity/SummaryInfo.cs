/*
 * Builds a game summary from InfinityChallengeSummaryResponse, copying the totals and wrapping
 * each completed board in a BoardSummaryInfo. MajorChestType, the collectibles dictionary and
 * LastTicketPackage are not filled from the response; they keep their defaults until callers set
 * them.
 */
using System.Collections.Generic;
using Evtero.Ext;
using Slots.Common.API.Model.InfinityChallenge;
using Slots.Common.API.Model.LotteryTickets;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Data, that you recieve after infinity challenge game completed
    /// </summary>
    public class SummaryInfo
    {
        public InfinityChallengeGameType GameType { get; }
        public int CompletedMissions { get; }
        public int RewardsCount { get; }
        public double TotalCoinsWon { get; }
        public IList<BoardSummaryInfo> BoardsCompleted { get; } = new List<BoardSummaryInfo>();
        public int MajorChestType { get; set; }
        /// <summary>
        /// A public field, not a property, that starts empty.
        /// </summary>
        public Dictionary<int, int> CollectiblesIdsDictionary = new Dictionary<int, int>(); 
        public Package LastTicketPackage { get; set; }

        public SummaryInfo(InfinityChallengeSummaryResponse summaryInfo)
        {
            // Game type text that cannot be parsed defaults to Chase.
            GameType = summaryInfo.GameType.ParseValuedEnum(InfinityChallengeGameType.Chase);
            CompletedMissions = summaryInfo.CompletedMissions;
            RewardsCount = summaryInfo.RewardsCount;
            TotalCoinsWon = summaryInfo.TotalCoinsWon;

            // BoardsCompleted keeps the response's order; a null BoardsCompleted in the response
            // throws NullReferenceException here.
            foreach (var board in summaryInfo.BoardsCompleted)
            {
                BoardsCompleted.Add(new BoardSummaryInfo(board));
            }
        }
    }
}
