/*
 * Receives the result of a paid spin from Slot450MaasApi.SpinAsync. It shares most members with
 * the free spin response but holds the bet as a long and adds InitializedWheel. It has no
 * accumulated win, sku reward data or free spin frames, and it implements no interface.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin
{
    public class Slot450MaasSpinResponse
    {
        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.WinInfo WinInfo { get; set; }

        public GameField GameField { get; set; }

        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.PierreMaasFreeSpinWon FreeSpinWon { get; set; }

        public Combinations Combinations { get; set; }

        public ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto.WinTypeModel WinType { get; set; }

        public NextRouteModel Route { get; set; }

        /// <summary>
        /// Bet here is a long, unlike the double Bet in Slot450FramesByBetInfo.
        /// </summary>
        public long Bet { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public List<Slot450CoinReplacement> CoinIconReplacement { get; set; }

        public List<Slot450FramesByBetInfo> FramesByBetInfo { get; set; }

        public List<Slot450CoinsAward> CoinsAward { get; set; }
        
        /// <summary>
        /// Wheel data sent with a spin: the wheel itself, the won wedge id and a selection id, as
        /// defined in Slot450WheelDto.
        /// </summary>
        public Slot450WheelDto InitializedWheel { get; set; }

        public IDictionary<string, MilestoneItem> Milestones { get; set; }

        public AverageBetDto AvgBet { get; set; }
    }
}
