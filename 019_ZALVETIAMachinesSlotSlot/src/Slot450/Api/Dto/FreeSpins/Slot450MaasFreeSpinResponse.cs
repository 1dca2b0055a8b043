/*
 * Receives the result of a free spin, and is the type Slot450MaasApi.FreeSpinAsync asks the
 * request conveyor to return. It bundles the new game field, user balance, win data, free spin
 * counters and the next route with this slot's frame, coin and milestone state. Because it
 * implements IFreeSpinsSkuDataResponse and IFreeSpinInfoContainableResponse, code written against
 * those interfaces can read it without knowing the slot.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins
{
    public class Slot450MaasFreeSpinResponse : IFreeSpinsSkuDataResponse, IFreeSpinInfoContainableResponse
    {
        public GameField GameField { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.WinInfo WinInfo { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.PierreMaasFreeSpinWon FreeSpinWon { get; set; }

        public NextRouteModel Route { get; set; }
        public Combinations Combinations { get; set; }

        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.WinTypeModel WinType { get; set; }

        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }

        /// <summary>
        /// Next and finished rewards are two separate members of the same SkuRewardData type.
        /// </summary>
        public SkuRewardData NextSkuReward { get; set; }

        public SkuRewardData FinishedSkuReward { get; set; }

        /// <summary>
        /// Frames come in two forms: a list per bet in FramesByBetInfo, and a separate free spin
        /// frames object in FramesFreeSpins.
        /// </summary>
        public List<Slot450FramesByBetInfo> FramesByBetInfo { get; set; }
        public Slot450FreeSpinsFrames FramesFreeSpins { get; set; }

        public List<Slot450CoinsAward> CoinsAward { get; set; }

        public List<Slot450CoinReplacement> CoinIconReplacement { get; set; }

        public IDictionary<string, MilestoneItem> Milestones { get; set; }

        public AverageBetDto AvgBet { get; set; }
    }
}
