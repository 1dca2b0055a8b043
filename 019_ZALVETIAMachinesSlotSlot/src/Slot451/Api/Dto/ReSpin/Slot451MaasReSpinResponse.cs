/*
 * Response to a respin request, returned typed by ReSpinAsync. It carries the field and win data,
 * respin counters, new and previous sticky icons as DTOs reused from another slot, separate respin
 * and overall accumulated wins, the balance, replaced positions as strings, a social jackpot and
 * SKU reward data. Like the free-spin response it implements IFreeSpinsSkuDataResponse, but not
 * IFreeSpinInfoContainableResponse.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin
{
    public class Slot451MaasReSpinResponse : IFreeSpinsSkuDataResponse
    {
        public GameField GameField { get; set; }
        public WinInfo WinInfo { get; set; }
        public NextRouteModel Route { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        /// <summary>
        /// List of counters with total and current amounts per id; the start-game response carries
        /// the same type.
        /// </summary>
        public Slot451RespinsCounterDto Respins { get; set; }
        public Slot355NewStickyIconsDto NewStickyIcons { get; set; }
        public Slot355ReplacementsDto PreviousStickyIcons { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public List<string> ReplacedPositions { get; set; }
        public Slot379SocialJackpotDto SocialJackpot { get; set; } 
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
    }
}
