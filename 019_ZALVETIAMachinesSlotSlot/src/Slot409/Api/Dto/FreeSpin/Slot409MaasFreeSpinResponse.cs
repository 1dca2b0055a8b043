/*
 * Result type of Slot409MaasApi.FreeSpinAsync, so the free-spin reply carries these fields. It
 * implements the two shared interfaces, so code written against those interfaces can take it. It
 * adds the slot's own state: bowl milestones, bowl replacements, chest rewards, multipliers,
 * re-spin counters and mode, and the collected win sum.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.MysteryIconReplacement;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin
{
    public class Slot409MaasFreeSpinResponse : IFreeSpinInfoContainableResponse, IFreeSpinsSkuDataResponse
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
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
        public Slot409MilestoneDto Milestones { get; set; }
        /// <summary>
        /// Bowl replacements use the shared mystery-icon replacement type here, not
        /// Slot409BowlReplacementDto.
        /// </summary>
        public SlotMysteryIconReplacementDto BowlReplacements { get; set; }
        /// <summary>
        /// Re-spin counters and mode travel with free spins too, as the same shared types the spin
        /// and re-spin replies use.
        /// </summary>
        public DefaultReSpinsCounters ReSpins { get; set; }
        public Slot409ChestRewardsDto ChestRewards { get; set; }
        public IList<Slot409MultiplierDto> Multipliers { get; set; }
        public long CollectedWinSum { get; set; }
        public Slot390RespinModeDto RespinMode { get; set; }
    }
}
