using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model
{
    /// <summary>
    /// What its spin, free spin and wheel answers share, as their route providers fill it and its spin response
    /// provider reads it: the field, the win, the balance, the bet, the free spins, milestones and the wheel.
    /// </summary>
    public class Slot450MaasBaseModel : IBaseMaasResponse, IExtraWinResponse, IUserBalanceResponse
    {
        public string NextRoute { get; set; }

        public GameField GameField { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public List<Line> WinLines { get; set; }

        public long WinAmount { get; set; }

        public long CollapsingWinAmount { get; set; }

        public ExtraWinType WinType { get; set; }

        public long BalanceInCoins { get; set; }

        public long AverageBet { get; set; }

        public long Bet { get; set; }

        public int CurrentFreeSpinCount { get; set; }

        public int TotalFreeSpinCount { get; set; }

        public bool IsAnyFreeSpins { get; set; }

        public int NewFreeSpinCount { get; set; }

        public long FreeSpinAccumulatedWin { get; set; }

        public MilestonesModel MilestonesModel { get; set; }

        public Slot450WheelModel Wheel { get; set; }

        public Slot450PlayedWheelModel PlayedWheel { get; set; }

        public SkuRewardData NextSkuReward { get; set; }
    }
}
