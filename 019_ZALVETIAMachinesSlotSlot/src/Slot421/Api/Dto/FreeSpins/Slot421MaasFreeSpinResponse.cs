/*
 * Response type that FreeSpinAsync requests from the freeSpin address, and the one paired with the
 * spin model on the freeSpin route. It shares most fields with the spin response and adds the
 * accumulated win and the next and finished SKU reward data. It also implements the two free-spin
 * interfaces that the spin response does not. It has no WheelAccumulatedWin, unlike the spin and
 * wheel responses.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Nudging;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins
{
    public class Slot421MaasFreeSpinResponse: IFreeSpinsSkuDataResponse, IFreeSpinInfoContainableResponse
    {
        public GameField GameField { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public WinInfo WinInfo { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public Slot421FreeSpinsModeDto FreeSpinMode { get; set; }
        public NextRouteModel Route { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public Slot421WheelDto InitializedWheel { get; set; }
        /// <summary>
        /// Belt awards are a list of prize entries, each with a type, a multiplier and a position.
        /// </summary>
        public List<Slot421PrizeDto> BeltAwards { get; set; }
        /// <summary>
        /// Background and free-spin belt progress share one by-bet type, a list of bet and position
        /// pairs.
        /// </summary>
        public Slot421BgBeltsByBet BgBeltsByBet { get; set; }
        public Slot421BgBeltsByBet FsBeltByBet { get; set; }
        public AverageBetDto AvgBet { get; set; }
        public TypedBetDto Bet { get; set; }
        public Slot421ReelToNudgeDto ReelToNudge { get; set; }
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
    }
}
