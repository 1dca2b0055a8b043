/*
 * Result type of Slot409MaasApi.StartGameAsync. It carries the bet setup, user status and line
 * count, the icon pay table, and milestone progress with its configuration. It also has the same
 * chest, multiplier, re-spin and collected-win fields that the spin replies carry.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.CashIcon;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression;
using Slots.Common.API.Model.Machine.Features;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame
{
    public class Slot409MaasStartGameResponse
    {
        public GameField GameField { get; set; }
        public NextRouteModel Route { get; set; }
        public MaasBetDto Bets { get; set; }
        public TypedBetDto Bet { get; set; }
        public MaasUserStatus UserStatus { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }
        public LinesCount LinesCount { get; set; }
        /// <summary>
        /// Only this reply carries the ScatIcons pay table and, in MilestonesConfiguration, the
        /// bowl milestone thresholds.
        /// </summary>
        public Slot409PayTable ScatIcons { get; set; }
        public Slot409MilestoneDto Milestones { get; set; }
        public Slot390RespinModeDto RespinMode { get; set; }
        public Slot409MilestonesConfigurationDto MilestonesConfiguration { get; set; }
        /// <summary>
        /// The cash icon code divides bet feature values by the start-game model's BetMultiplier.
        /// </summary>
        public int BetMultiplier { get; set; }
        public Slot409ChestRewardsDto ChestRewards { get; set; }
        public IList<Slot409MultiplierDto> Multipliers { get; set; }
        public DefaultReSpinsCounters ReSpins { get; set; }
        public long CollectedWinSum { get; set; }
        public PierreMaasFreeSpinAccumulatedWin AccumulatedWin { get; set; }
    }
}
