/*
 * Holds the start-game answer once it has been read in, with no logic of its own. It carries the
 * bets offered and the last one used, the field shown, and the free spins and re-spins already in
 * progress with their accumulated wins, so a session can resume where it stopped.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.Slot332.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Model
{
    /// <summary>
    /// The model its start-game answer is read into: bets, the field, the free spins and re-spins
    /// running, jackpots and the sticky icons to restore.
    /// </summary>
    public class Slot455MaasStartGameModel : IUserBalanceResponse, ICommunalJackpotBonusProvider, IStartGameRoutResponse
    {
        public string NextRoute { get; set; }

        public long BalanceInCoins { get; set; }

        /// <summary>
        /// Bets is an IList and may be any list the reader supplies; LastBet is a separate value,
        /// and nothing here ties it to an entry of Bets.
        /// </summary>
        public IList<long> Bets { get; set; }

        public DynamicMaxBetModel DynamicMaxBet { get; set; }

        public long LastBet { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public int TotalFreeSpinAmount { get; set; }

        public long AccumulatedWin { get; set; }

        public Slot455RespinsCounterDto Respins { get; set; }

        public Slot332AccumulatedWin ReSpinAccumulatedWin { get; set; }

        public MaasJackpots Jackpots { get; set; }

        public PrizePoolsModel PrizePools { get; set; }

        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }

        public Slot355StickyIconsModel NewStickyIcons { get; set; }
    }
}
