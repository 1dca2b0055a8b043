/*
 * Turns a BoardProgressInfoResponse into board progress: the spot, the parsed option and status,
 * the raw info object, an optional reward and whether a roll already happened. Later calls can
 * clear the info or change its mission progress.
 */
using System;
using Evtero.Ext;
using Slots.Common.API.Model.InfinityChallenge;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Data for infinity challenge board progress
    /// </summary>
    public class BoardProgress
    {
        public int SpotId { get; }
        public InfinityChallengeSpinOption Option { get; }
        public object Info { get; private set; }
        /// <summary>
        /// Null whenever Info is not a MissionInfo, including after ResetInfo.
        /// </summary>
        public MissionInfo MissionInfo => Info as MissionInfo;
        public BoardReward Reward { get; }
        public InfinityChallengeStatus Status { get; }
        public bool ProgressExists { get; }

        public BoardProgress(BoardProgressInfoResponse progressInfo)
        {
            SpotId = progressInfo.SpotId;
            // Option text that cannot be parsed falls back to Unknown.
            Option = progressInfo.Option.ParseValuedEnum(InfinityChallengeSpinOption.Unknown);
            Info = progressInfo.Info;

            // Reward stays null when the response has no reward info.
            if (progressInfo.RewardInfo != null)
            {
                Reward = new BoardRewardInfo(progressInfo.RewardInfo);
            }

            // Status text that cannot be parsed is read as Completed, not as an unknown state.
            Status = progressInfo.Status.ParseValuedEnum(InfinityChallengeStatus.Completed);
            ProgressExists = progressInfo.NotFirstRoll;
        }

        public void ResetInfo()
        {
            Info = null;
        }

        /// <summary>
        /// Precondition: Info must be a MissionInfo; otherwise MissionInfo is null and this line
        /// throws NullReferenceException.
        /// </summary>
        public void UpdateMissionProgress(double progress)
        {
            MissionInfo.Progress = progress;
        }
    }
}
