/*
 * Holds the start answer as the start route provider reads it and feeds that provider's conversion
 * to the common start response. It exposes the balance, next route and social jackpot bonus
 * through its interfaces.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model
{
    /// <summary>The model its start's answer is read into.</summary>
    public class Slot369MaasStartGameModel : IUserBalanceResponse, IStartGameRoutResponse, ICommunalJackpotBonusProvider
    {
        /// <summary>
        /// When it equals the wheel route, the common start reports the bonus game as not
        /// completed.
        /// </summary>
        public string NextRoute { get; set; }

        public long BalanceInCoins { get; set; }

        public IList<long> Bets { get; set; }

        public long LastBet { get; set; }

        public List<List<int>> ViewReels { get; set; }

        public FreeSpinsDto FreeSpins { get; set; }

        public long FreeSpinsAccumulatedWin { get; set; }

        public Slot336MaasJackpots Jackpots { get; set; }

        public CommunalJackpotsBonusModel CommunalJackpotsBonusModel { get; set; }
    }
}
