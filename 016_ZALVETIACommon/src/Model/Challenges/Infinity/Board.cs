using System;
using System.Collections.Generic;
using Evtero.Ext;
using Slots.Common.API.Model.InfinityChallenge;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Data for infinity challenge board
    /// </summary>
    public class Board
    {
        public int Id { get; }
        public InfinityChallengeBoardType BoardType { get; }
        public string Name { get; }
        public int SpotCount { get; }
        public int SegmentCount { get; }
        public BoardProgress Progress { get; private set; }
        public IEnumerable<SpotInfo> Spots { get; }
        public BoardReward Reward { get; private set; }

        /// <summary>
        /// Progress and Reward stay null until UpdateProgress runs, so callers must check before
        /// use.
        /// </summary>
        public Board(BoardInfo boardInfo)
        {
            Id = boardInfo.Id;
            Name = boardInfo.Name;
            SpotCount = boardInfo.SpotCount;
            SegmentCount = boardInfo.SegmentCount;
            Spots = boardInfo.Spots;
            // The board type is the board id cast to the enum, falling back to Undefined for ids
            // with no member.
            BoardType = Enum.IsDefined(typeof(InfinityChallengeBoardType), boardInfo.Id) ? (InfinityChallengeBoardType)boardInfo.Id : InfinityChallengeBoardType.Undefined;
            Reward = null;
            Progress = null;
        }

        /// <summary>
        /// Each update replaces progress and reward with new objects instead of changing the old
        /// ones.
        /// </summary>
        public void UpdateProgress(BoardProgressInfoResponse progressInfo)
        {
            Progress = new BoardProgress(progressInfo);
            // As in BoardProgress, Reward stays null when the response carries no reward info.
            Reward = progressInfo.RewardInfo != null ? new BoardRewardInfo(progressInfo.RewardInfo) : null;
        }
    }
}
