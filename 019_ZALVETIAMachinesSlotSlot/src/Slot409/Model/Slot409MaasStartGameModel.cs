/*
 * Holds the start-game answer that a session is restored from: the balance, the bet list, the last
 * and typed bet, the field, any running free spins and re-spins, per-grid re-spin counters, bowl
 * progress with its milestone thresholds, chests, multipliers and the communal jackpot bonus. It
 * shares the counter, milestone, chest and multiplier types with the spin model and, like it,
 * implements ISlot409ReSpinsCountersHolder, so one routine can fill the counters on either model.
 * Properties without an initialiser stay null or zero until set.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Model
{
    /// <summary>
    /// The model its start-game answer is read into: bets, the field, the free spins and re-spins
    /// running, the bowls, chests and multipliers to restore.
    /// </summary>
    public class Slot409MaasStartGameModel : IUserBalanceResponse, ICommunalJackpotBonusProvider, IStartGameRoutResponse,
        ISlot409ReSpinsCountersHolder
    {
        public string NextRoute { get; set; }

        public long BalanceInCoins { get; set; }

        public IList<long> Bets { get; set; }

        public DynamicMaxBetModel DynamicMaxBet { get; set; }

        public long LastBet { get; set; }

        public TypedBetDto TypedBet { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public int TotalFreeSpinAmount { get; set; }

        public long CollectedWinSum { get; set; }

        public long AccumulatedWin { get; set; }

        public long ReSpinsFreeSpinsWinAmount { get; set; }

        public int LinesCount { get; set; }

        public List<PaytableItem> PayTable { get; set; }

        /// <summary>
        /// What each cash icon's value is divided by; never 0 (read as 1).
        /// </summary>
        public int BetMultiplier { get; set; }

        public int RespinMode { get; set; }

        /// <summary>
        /// As in the spin model, these three back the counters holder's write-only setters.
        /// </summary>
        public int ReSpinCount { get; set; }

        public int ReSpinTotalAmount { get; set; }

        public Slot409ReSpinsCountersModel ReSpinsCountersModel { get; set; }

        public Slot409MilestonesModel MilestonesModel { get; set; }

        /// <summary>
        /// Only the start-game model carries the milestones' thresholds; the spin model carries
        /// only the progress.
        /// </summary>
        public Slot409MilestonesConfigurationModel MilestonesConfigurationModel { get; set; }

        public Slot409ChestRewardsModel ChestRewards { get; set; }

        public Slot409MultipliersModel Multipliers { get; set; }

        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }
    }
}
