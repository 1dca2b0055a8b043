/*
 * Response type that SpinAsync requests from the spin address, and the one paired with the spin
 * model on the spin route. It carries the reel field, win data, bet and balance, free-spin state,
 * belt progress and awards, a reel nudge and milestones. It also holds the initialized wheel with
 * the wheel accumulated win. Unlike the free-spin and wheel responses, it implements no interface
 * and has no SKU reward fields.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Nudging;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin
{
    public class Slot421MaasSpinResponse
    {
        public WinInfo WinInfo { get; set; }
        public GameField GameField { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        public NextRouteModel Route { get; set; }
        public TypedBetDto Bet { get; set; }
        public AverageBetDto AvgBet { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public Slot421FreeSpinsModeDto FreeSpinMode { get; set; }
        /// <summary>
        /// InitializedWheel uses the same wheel DTO that the wheel response returns as PlayedWheel.
        /// </summary>
        public Slot421WheelDto InitializedWheel { get; set; }
        public Slot421WheelAccumulatedWinDto WheelAccumulatedWin { get; set; }
        public Slot421BgBeltsByBet BgBeltsByBet { get; set; }
        public Slot421BgBeltsByBet FsBeltByBet { get; set; }
        public List<Slot421PrizeDto> BeltAwards { get; set; }
        public Slot421ReelToNudgeDto ReelToNudge { get; set; }
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
    }
}
