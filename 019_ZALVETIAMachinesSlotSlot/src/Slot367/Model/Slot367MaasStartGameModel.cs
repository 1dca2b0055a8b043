using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Model
{
    /// <summary>
    /// The machine's start-game answer as its readers take it (the fields are those they read), with what its route's
    /// start response provider hands the game: the route, the bets, the field, the balance, the paytable and jackpots.
    /// </summary>
    public class Slot367MaasStartGameModel : IUserBalanceResponse, IStartGameRoutResponse, ICommunalJackpotBonusProvider
    {
        public string NextRoute { get; set; }

        public IList<long> Bets { get; set; }

        public long LastBet { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public long BalanceInCoins { get; set; }

        public List<PaytableItem> PayTable { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }

        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }

        public int TotalReSpinCount { get; set; }

        /// <summary>The re-spins the last spin left going.</summary>
        public Slot367RespinMode RespinMode { get; set; }

        /// <summary>The re-spins left.</summary>
        public int ReSpinCount { get; set; }

        /// <summary>The coins on the re-spins' board the last spin left.</summary>
        public Slot367ScatValues ScatValues { get; set; }

        /// <summary>The free spins in all and the feature's win so far.</summary>
        public int TotalFreeSpinAmount { get; set; }

        public int CurrentFreeSpinAmount { get; set; }

        public long AccumulatedWin { get; set; }

        /// <summary>The bowls' progress at the start.</summary>
        public MaasProgressStateModel ProgressState { get; set; }
    }
}
