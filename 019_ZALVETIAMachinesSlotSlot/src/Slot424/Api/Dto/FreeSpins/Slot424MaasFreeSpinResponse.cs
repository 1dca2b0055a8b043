/*
 * Result type that Slot424MaasApi.FreeSpinAsync requests for one free spin. It bundles the reel
 * field, balance, win data, free-spin progress, respins won, boost multipliers, ways counts, SKU
 * rewards and milestone state. The three interfaces it implements let shared free-spin, SKU reward
 * and milestone handling read it without knowing the Slot424 type.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin.BoostFeature;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins
{
    public class Slot424MaasFreeSpinResponse : IFreeSpinsSkuDataResponse, IFreeSpinInfoContainableResponse,
        IMilestoneDtoProvider
    {
        public GameField GameField { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public WinInfo WinInfo { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }

        public NextRouteModel Route { get; set; }

        public Combinations Combinations { get; set; }

        public WinTypeModel WinType { get; set; }

        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }

        /// <summary>
        /// Respins awarded during this free spin, as a list of mode id and amount pairs.
        /// </summary>
        public Slot424RespinsWonDto RespinsWon { get; set; }

        public SkuRewardData NextSkuReward { get; set; }

        public SkuRewardData FinishedSkuReward { get; set; }

        /// <summary>
        /// Instant win amount, a long like the bet amounts in the spin request and response.
        /// </summary>
        public long InstantWin { get; set; }

        public Slot424BoostFeatureDto BoostFeature { get; set; }

        public WaysCountInfoDto WayCountsInfo { get; set; }

        public IDictionary<string, MilestoneItem> Milestones { get; set; }

        public IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; set; }

        /// <summary>
        /// Respin counters in the shared default format, held apart from the Slot424-specific
        /// RespinsWon list.
        /// </summary>
        public DefaultReSpinsCounters ReSpins { get; set; }

    }
}
