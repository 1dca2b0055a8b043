/*
 * Result type that Slot424MaasApi.SpinAsync requests for a base-game spin. Besides field, win and
 * balance data it reports the bet and average bet, any free spins or respins won, the mystery
 * icon, boost multipliers, instant win and new sticky icons. Implementing IMilestoneDtoProvider
 * lets shared milestone handling read its Milestones and MilestonesUpdate maps.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin.BoostFeature;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin
{
    public class Slot424MaasSpinResponse : IMilestoneDtoProvider
    {
        public WinInfo WinInfo { get; set; }
        public GameField GameField { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }

        public NextRouteModel Route { get; set; }

        /// <summary>
        /// Bet and AverageBet are long amounts, the same type as SpinBet in Slot424SpinRequestDto.
        /// </summary>
        public long Bet { get; set; }

        public long AverageBet { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        /// <summary>
        /// Mystery icon for this spin, the same type the start-game response carries.
        /// </summary>
        public Slot424MysteryIcon MysteryIcon { get; set; }

        public Slot424RespinsWonDto RespinsWon { get; set; }

        public WaysCountInfoDto WayCountsInfo { get; set; }

        public IDictionary<string, MilestoneItem> Milestones { get; set; }

        public IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; set; }

        public long InstantWin { get; set; }

        public Slot424BoostFeatureDto BoostFeature { get; set; }

        public DefaultReSpinsCounters ReSpins { get; set; }

        public Slot355NewStickyIconsDto NewStickyIcons { get; set; }
    }
}
