/*
 * Result type that Slot424MaasApi.ReSpinAsync requests for one respin. Alongside field, win and
 * balance data it carries respin counters, sticky icons added this respin and those kept from
 * before, replaced positions, a social jackpot and two accumulated wins. It implements only
 * IFreeSpinsSkuDataResponse and has a Milestones map but no MilestonesUpdate map, unlike the spin
 * and free-spin responses.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin.BoostFeature;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin
{
    public class Slot424MaasReSpinResponse: IFreeSpinsSkuDataResponse
    {
        public GameField GameField { get; set; }
        public WinInfo WinInfo { get; set; }
        public NextRouteModel Route { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        /// <summary>
        /// Per-counter respin state as a list of Slot424CounterInfo entries, not the
        /// DefaultReSpinsCounters used by the spin and free-spin responses.
        /// </summary>
        public Slot424RespinsCounterDto Respins { get; set; }
        public Slot355NewStickyIconsDto NewStickyIcons { get; set; }
        public Slot355ReplacementsDto PreviousStickyIcons { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        /// <summary>
        /// Two accumulated wins of different types: ReSpinAccumulatedWin uses the Slot332 type,
        /// AccumulatedWin the PierreMaas free-spin type.
        /// </summary>
        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public List<string> ReplacedPositions { get; set; }
        public Slot379SocialJackpotDto SocialJackpot { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
        public WaysCountInfoDto WayCountsInfo { get; set; }
        public Slot424BoostFeatureDto BoostFeature { get; set; }
        
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
    }
}
