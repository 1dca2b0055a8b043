/*
 * The start-game response for this slot: balance, the bet lists, the restore state for free spins
 * and the wheel, belts, jackpots and milestones. It fulfils the shared start-game and
 * communal-jackpot interfaces. The scatter controller falls back to its AccumulatedWin when no
 * previous spin response exists.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Bet;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneConfiguration;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Model
{
    public class Slot421MaasStartGameModel : IStartGameRoutResponse, ICommunalJackpotBonusProvider
    {
        public string NextRoute { get; set; }
        public long BalanceInCoins { get; set; }
        public long AverageBet { get; set; }
        public bool IsAnyFreeSpins { get; set; }
        /// <summary>
        /// All bets, and separately the bets the player is eligible for, alongside the last bet
        /// used.
        /// </summary>
        public IList<long> Bets { get; set; }

        public DynamicMaxBetModel DynamicMaxBet {get; set;}
        public long LastBet { get; set; }
        public IList<long> EligibleBets { get; set; }

        public List<List<int>> ViewReels { get; set; }
        /// <summary>
        /// Used as the starting footer total for free-spin scatter coins when no previous spin
        /// response exists.
        /// </summary>
        public long AccumulatedWin { get; set; }
        public List<PaytableItem> PayTable { get; set; }
        public int TotalFreeSpinAmount { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }
        public Slot421FreeSpinModeEnum FreeSpinMode { get; set; }
        public Slot421WheelModel Wheel { get; set; }
        public MaasJackpots Jackpots { get; set; }
        public long WheelAccumulatedWin { get; set; }

        /// <summary>
        /// Belt configuration for the base game; free-spin belts by bet are given separately below.
        /// </summary>
        public Slot421BeltConfigModel BgBeltConfigModel { get; set; }

        public Slot421BgBeltsByBet BgBeltsByBet { get; set; }
        public Slot421BgBeltsByBet FsBeltsByBet { get; set; }
        public TypedBetModel BetModel { get; set;}
        /// <summary>
        /// Backs the communal-jackpot interface this model implements.
        /// </summary>
        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }
        public MilestonesModel MilestonesModel { get; set; }
        public MilestonesConfigurationModel MilestonesConfigurationModel { get; set; }
    }
}
