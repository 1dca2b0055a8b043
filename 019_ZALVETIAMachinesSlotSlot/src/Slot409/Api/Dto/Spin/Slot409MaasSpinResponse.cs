/*
 * Result type of Slot409MaasApi.SpinAsync. Unlike the free-spin and re-spin replies, it implements
 * no interfaces, and it is the only one of them that carries Bet and AverageBet. Alongside the
 * shared win, field, route and balance data, it holds the slot's milestones, bowl replacements,
 * sticky icons, chests, multipliers, re-spin state and collected win sum.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.MysteryIconReplacement;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin
{
    public class Slot409MaasSpinResponse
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
        public Slot409MilestoneDto Milestones { get; set; }
        public DefaultReSpinsCounters ReSpins { get; set; }
        public Slot390RespinModeDto RespinMode { get; set; }
        public SlotMysteryIconReplacementDto BowlReplacements { get; set; }
        /// <summary>
        /// Sticky icons use the Slot336 re-spin type, which the re-spin reply shares.
        /// </summary>
        public Slot336ReSpinNewStickyIconsDto NewStickyIcons { get; set; }
        public Slot409ChestRewardsDto ChestRewards { get; set; }
        public IList<Slot409MultiplierDto> Multipliers { get; set; }
        /// <summary>
        /// Collected win sum is a long, as in every other reply type here.
        /// </summary>
        public long CollectedWinSum { get; set; }
    }
}
