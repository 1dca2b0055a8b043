/*
 * Response type that WheelSpinAsync requests from the wheel address, paired with the spin model on
 * the wheel route. It reports the played wheel and the wheel accumulated win, along with free-spin
 * state, belt progress and awards. It also carries social jackpot wins and SKU reward data. It has
 * no GameField and carries raw ViewReels and WinLines instead.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421MaasWheelSpinResponse : IFreeSpinsSkuDataResponse, IFreeSpinInfoContainableResponse
    {
        public NextRouteModel Route { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public WinInfo WinInfo { get; set; }
        /// <summary>
        /// PlayedWheel pairs the wheel state with the won wedge id and a selection id.
        /// </summary>
        public Slot421WheelDto PlayedWheel { get; set;}
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public Slot421FreeSpinsModeDto FreeSpinMode { get; set; }
        public WinTypeModel WinType { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public Slot421WheelAccumulatedWinDto WheelAccumulatedWin { get; set; }
        public List<Slot421PrizeDto> BeltAwards { get; set; }
        public Slot421BgBeltsByBet BgBeltsByBet { get; set; }
        public Slot421BgBeltsByBet FsBeltByBet { get; set; }
        public List<List<int>> ViewReels { get; set; }
        public List<Line> WinLines { get; set; }
        public AverageBetDto AvgBet { get; set; }
        /// <summary>
        /// SocialJackpot wraps a list of jackpot id and win amount pairs.
        /// </summary>
        public Slot421SocialJackpotDto SocialJackpot { get; set; }
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
    }
}
