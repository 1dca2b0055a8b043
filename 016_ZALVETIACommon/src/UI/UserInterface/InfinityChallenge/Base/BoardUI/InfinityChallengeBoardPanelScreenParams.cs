/*
 * Input for setting up a board screen: skip card info, board type, whether it is the last board,
 * board and grand rewards, round and remaining time. The base screen's InitializeAsync reads only
 * SkipCardsInfo.
 */
using System;
using Slots.Common.API.Model.InfinityChallenge;
using ZALVETIA.Common.Model.Challenges.Infinity;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI
{
    public class InfinityChallengeBoardPanelScreenParams
    {
        public SkipCardsInfo SkipCardsInfo { get; set; }
        public InfinityChallengeBoardType BoardType { get; set; }
        public bool IsLastBoard { get; set; }
        public InfinityReward BoardReward { get; set; }
        public InfinityReward GrandReward { get; set; }
        public int Round { get; set; }
        public DateTime RemainingTime { get; set; }
    }
}
