using System.Threading;
using System.Threading.Tasks;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin.Model;

namespace Slots.Common.Plugin
{
    /// <summary>The server's game calls a machine makes; the host hands in its implementation.</summary>
    public interface IGameService
    {
        /// <summary>Starts the game: its bets, pay table and the state to restore (cancelled while it is out, where the token is).</summary>
        Task<StartGameResponse> StartGameAsync(int subGameId, CancellationToken token = default);

        /// <summary>One spin on the bet (bet id and value per line), lines and bet multiplier given; the result is read as a TSpinResult.</summary>
        Task<SpinGameResponse> SpinAsync<TSpinResult>(int subGameId, int betId, long betValue, int linesCount,
            MultiplierData multiplierData, ApiRequest.Cheat cheat) where TSpinResult : SpinResult;

        /// <summary>The game's saved state (its last spin and bonus progress).</summary>
        Task<StartGameResponse> StateAsync(int subGameId);

        /// <summary>One step of a bonus game: the selection made in it and what to do.</summary>
        Task<T> BonusAsync<T>(int selection, int subGameId, BonusAction action = BonusAction.Select,
            ApiRequest.Cheat cheat = ApiRequest.Cheat.None);

        /// <summary>Drops the bonus left unfinished so that it is not offered for restoring again.</summary>
        Task CancelBonusRestore(int subGameId);
    }
}
