/*
 * Holds the start-game answer as settable auto-properties with no logic. Through its three
 * interfaces, shared code can read the balance, the next route and the award zone from it.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Model
{
    /// <summary>
    /// The model its start-game answer is read into: bets, the field, the free spins and re-spins
    /// running, the award zone, jackpots and the first-time feature.
    /// </summary>
    public class Slot417MaasStartGameModel : IUserBalanceResponse, IStartGameRoutResponse, IStartGameAwardZoneResponse
    {
        public string NextRoute { get; set; }

        public long BalanceInCoins { get; set; }

        /// <summary>
        /// The selectable bets; LastBet is kept separately, so the restored bet need not be looked
        /// up in this list.
        /// </summary>
        public IList<long> Bets { get; set; }

        public DynamicMaxBetModel DynamicMaxBet { get; set; }

        public long LastBet { get; set; }

        /// <summary>
        /// Indexed as [reel][row], like the spin model's view.
        /// </summary>
        public List<List<int>> ViewReels { get; set; }

        public List<PaytableItem> PayTable { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public int TotalFreeSpinAmount { get; set; }

        /// <summary>
        /// AccumulatedWin and ReSpinAccumulatedWin are separate totals, so a game resumed
        /// mid-feature can restore each one independently.
        /// </summary>
        public long AccumulatedWin { get; set; }

        public long ReSpinAccumulatedWin { get; set; }

        public Slot417MysteryIcon MysteryIcon { get; set; }

        public Slot417RespinsCounterDto Respins { get; set; }

        public AwardZoneModel AwardZone { get; set; }

        public MaasJackpots Jackpots { get; set; }

        public PrizePoolsModel PrizePools { get; set; }

        public bool IsFirstTimeUserExperienceFeature { get; set; }
    }
}
