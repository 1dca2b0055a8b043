/*
 * Response type that StartGameAsync requests from the startGame address, paired with the
 * start-game model on the start route. Besides the reel field, route, bets and balance, it carries
 * data the other responses lack. That data is wheel statuses, belt configuration, jackpots, a
 * social jackpot bonus message and milestone configuration. It implements IMaasUserStatus and
 * holds two MaasUserStatus properties, UserStatus and UserBalance.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame
{
    public class Slot421MaasStartGameResponse : IMaasUserStatus
    {
        public GameField GameField { get; set; }
        public MaasUserStatus UserStatus { get; set; }
        public NextRouteModel Route { get; set; }
        public MaasBetDto Bets { get; set; }
        public MaasUserStatus UserBalance { get; set; }
        public FreeSpinsDto FreeSpins { get; set; }
        /// <summary>
        /// AccumulatedWin here uses a type from Slot332's DTOs, not the PierreMaas type used in the
        /// free-spin and wheel responses.
        /// </summary>
        public Slot332AccumulatedWin AccumulatedWin { get; set; }
        public Slot421FreeSpinsModeDto FreeSpinMode { get; set; }
        /// <summary>
        /// WheelsStatus holds a list of wheel start states, while spin results carry a single wheel
        /// DTO.
        /// </summary>
        public Slot421WheelStatusDto WheelsStatus { get; set; }
        public MaasJackpots Jackpots { get; set; }
        public Slot421WheelAccumulatedWinDto WheelAccumulatedWin { get; set; }
        public Slot421BeltConfigDto BeltsConfig { get; set; }
        public Slot421BgBeltsByBet  BgBeltsByBet { get; set; }
        public Slot421BgBeltsByBet  FsBeltByBet { get; set; }
        public AverageBetDto AvgBet { get; set; }
        public TypedBetDto Bet { get; set; }
        public CommunalJackpotsBonusMessage SocialJackpotBonus { get; set; }
        public IDictionary<string, MilestoneItem> Milestones { get; set; }
        public IDictionary<string, List<MilestoneConfigurationItem>> MilestonesConfiguration { get; set; }
    }
}
