/*
 * Response to a base spin, returned typed by SpinAsync whichever of its two request bodies was
 * sent. Besides field, win, combination and route data it carries the bet and average bet as
 * longs, the balance, free-spin state, the mystery icon id, OrbMode, respins won and the milestone
 * dictionaries keyed by string. It implements IMilestoneDtoProvider.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin
{
    public class Slot451MaasSpinResponse : IMilestoneDtoProvider
    {
        public WinInfo WinInfo { get; set; }
        public GameField GameField { get; set; }
        public PierreMaasFreeSpinWon FreeSpinWon { get; set; }
        public Combinations Combinations { get; set; }
        public WinTypeModel WinType { get; set; }
        public NextRouteModel Route { get; set; }
        public long Bet { get; set; }
        public long AverageBet { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        /// <summary>
        /// Wraps a single icon id; the start-game response carries the same type.
        /// </summary>
        public Slot451MysteryIcon MysteryIcon { get; set; }
        public int OrbMode { get; set; }
        public Slot451RespinsWonDto RespinsWon { get; set; }
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
        public IDictionary<string, MilestoneUpdateDto> MilestonesUpdate { get; set; }
    }
}
