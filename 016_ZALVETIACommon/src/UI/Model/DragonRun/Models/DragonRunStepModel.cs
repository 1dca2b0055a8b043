/*
 * Turns one Dragon Run spin response into a step model: new position, landed wedge, board flags,
 * the next hit time, an optional milestone reward and the tile landed on with its reward.
 */
using System;
using Slots.Common.API.Model.DragonRun.DTO;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunStepModel
    {
        public int Position { get; set; }

        public int WedgeId { get; set; }

        public int ExtraWheelsCount { get; set; }

        public DragonRunTileType TileType { get; set; }

        public bool LastStep { get; set; }

        public bool LastBoard { get; set; }

        public TileRewardInfoModel RewardInfo { get; set; }

        public DateTime TimeOfHit { get; set; }

        public DragonRunMilestoneRewardModel MilestoneModel { get; set; }

        public bool NextStepAvailable { get; set; }

        public bool WedgeShieldAdded { get; set; }

        public DragonRunStepModel(DragonRunSpinResponse response)
        {
            Position = response.Position;
            WedgeId = response.WedgeId;
            ExtraWheelsCount = response.ExtraWheelsCount;
            LastStep = response.LastStep;
            LastBoard = response.LastBoard;
            // As in the game info, any non-zero TimeToHit becomes an absolute UTC time and 0
            // becomes DateTime.MinValue.
            TimeOfHit = response.TimeToHit != default(long)
                ? DateTime.UtcNow.AddMilliseconds((double)response.TimeToHit)
                : DateTime.MinValue;
            MilestoneModel = response.FinishBoardReward != null
                ? new DragonRunMilestoneRewardModel(response.FinishBoardReward)
                : null;
            NextStepAvailable = response.NextStepAvailable;
            WedgeShieldAdded = response.WedgeShieldAdded;

            DragonRunTileType tileType;
            // If the tile string does not parse, TileType stays the enum's default value and
            // RewardInfo stays null even when the response carries one. Enum.TryParse here is
            // case-sensitive and also accepts numeric strings.
            if (Enum.TryParse(response.TileType, out tileType))
            {
                TileType = tileType;
                RewardInfo = response.RewardInfo != null
                    ? new TileRewardInfoModel(response.RewardInfo)
                    : null;
            }
        }
    }
}
