/*
 * Result type that Slot424MaasApi.StartGameAsync requests when the game opens. It carries the
 * current state: field, route, bet options, balance, any free-spin or respin progress with their
 * accumulated wins, the mystery icon, sticky icons kept from before, boost multipliers, jackpots,
 * the scatter pay table and milestone configuration. It holds two MaasUserStatus properties,
 * UserBalance and UserStatus, and implements IMaasUserStatus.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin.BoostFeature;
using Slots.Common.API.Model.Machine.Features;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame
{
    public class Slot424MaasStartGameResponse : IMaasUserStatus
    {
        public GameField GameField { get; set; }

        public NextRouteModel Route { get; set; }

        public MaasBetDto Bets { get; set; }

        public MaasUserStatus UserBalance { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        /// <summary>
        /// Both accumulated wins here use the Slot332 type, whereas the free-spin and respin
        /// responses use the PierreMaas type for AccumulatedWin.
        /// </summary>
        public Slot332AccumulatedWin AccumulatedWin { get; set; }

        public Slot424MysteryIcon MysteryIcon { get; set; }

        public Slot424RespinsCounterDto Respins { get; set; }

        /// <summary>
        /// Scatter pay table; its inner list is also named ScatIcons, so the data path reads
        /// ScatIcons.ScatIcons.
        /// </summary>
        public Slot424PayTable ScatIcons { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }

        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }

        public MaasUserStatus UserStatus { get; set; }

        public WaysCountInfoDto WayCountsInfo { get; set; }

        public IDictionary<string, MilestoneItem> Milestones { get; set; }

        /// <summary>
        /// Milestone configuration keyed by string, each key mapping to a list of configuration
        /// items.
        /// </summary>
        public IDictionary<string, List<MilestoneConfigurationItem>> MilestonesConfiguration { get; set; }

        public int BetMultiplier { get; set; }

        public DefaultReSpinsCounters ReSpins { get; set; }

        public Slot355ReplacementsDto PreviousStickyIcons { get; set; }

        public Slot424BoostFeatureDto BoostFeature { get; set; }
    }
}
