/*
 * Receives the initial game state from Slot450MaasApi.StartGameAsync: game field, route, bets,
 * balance, free spins, jackpots, frame state, wheel status, milestones with their configuration,
 * and the average bet. It implements IMaasUserStatus so shared code can read the user status from
 * it without knowing the slot.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Features.FsSku;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using Slots.Common.API.Model.Machine.Features;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame
{
    public class Slot450MaasStartGameResponse : IMaasUserStatus
    {
        public GameField GameField { get; set; }

        public NextRouteModel Route { get; set; }

        /// <summary>
        /// Bets is a MaasBetDto, while Bet further down is a TypedBetDto; they are distinct
        /// members.
        /// </summary>
        public MaasBetDto Bets { get; set; }

        /// <summary>
        /// UserBalance and UserStatus share the MaasUserStatus type but are separate properties, so
        /// readers must pick the one they need.
        /// </summary>
        public MaasUserStatus UserBalance { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public Slot332AccumulatedWin AccumulatedWin { get; set; }

        public List<Slot450MaasPayTableItem> ScatIcons { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }
        
        /// <summary>
        /// Has the same type as AccumulatedWin but is kept as a separate value for re-spins.
        /// </summary>
        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }

        public MaasUserStatus UserStatus { get; set; }

        public List<Slot450FramesByBetInfo> FramesByBetInfo { get; set; }

        public Slot450FreeSpinsFrames FramesFreeSpins { get; set; }

        public Slot450WheelStatusDto WheelsStatus { get; set; }

        public TypedBetDto Bet { get; set; }

        public IDictionary<string, MilestoneItem> Milestones { get; set; }

        /// <summary>
        /// Keyed by string like Milestones, but each key maps to a list of configuration items
        /// rather than one item.
        /// </summary>
        public IDictionary<string, List<MilestoneConfigurationItem>> MilestonesConfiguration { get; set; }

        public AverageBetDto AvgBet { get; set; }
    }
}
