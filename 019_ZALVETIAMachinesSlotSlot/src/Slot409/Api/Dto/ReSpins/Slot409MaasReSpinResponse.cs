/*
 * Result type of Slot409MaasApi.ReSpinAsync. It implements IFreeSpinsSkuDataResponse only, not the
 * free-spin info interface that the free-spin reply also implements, and unlike that reply it has
 * no FreeSpinWon field. Besides the shared win, field, route and balance data, it carries
 * progressions, sticky icons, a social jackpot, milestones, chests, multipliers and free-spin
 * counters.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.MysteryIconReplacement;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Progression;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Features.SkuReward;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins
{
    public class Slot409MaasReSpinResponse : IFreeSpinsSkuDataResponse
    {
        public GameField GameField { get; set; }
        public WinInfo WinInfo { get; set; }
        public NextRouteModel Route { get; set; }
        public Combinations Combinations { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public WinTypeModel WinType { get; set; }
        /// <summary>
        /// Only this reply carries the shared progress state; the other replies report bowl
        /// progress only through Milestones.
        /// </summary>
        public ProgressStateDto Progressions { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
        public DefaultReSpinsCounters ReSpins { get; set; }
        public Slot390RespinModeDto RespinMode { get; set; }
        public Slot336ReSpinNewStickyIconsDto NewStickyIcons { get; set; }
        public Slot409MilestoneDto Milestones { get; set; }
        /// <summary>
        /// Mystery icon data uses the same shared type that the spin and free-spin replies name
        /// BowlReplacements.
        /// </summary>
        public SlotMysteryIconReplacementDto MysteryIcon { get; set; }
        public Slot367SocialJackpotDto SocialJackpot { get; set; }
        public Slot409ChestRewardsDto ChestRewards { get; set; }
        public IList<Slot409MultiplierDto> Multipliers { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public long CollectedWinSum { get; set; }
        public SkuRewardData NextSkuReward { get; set; }
        public SkuRewardData FinishedSkuReward { get; set; }
    }
}
