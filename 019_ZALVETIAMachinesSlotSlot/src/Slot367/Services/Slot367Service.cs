/*
 * Runs the machine's routes over its API and the shared bet service. The start answer has its bets
 * replaced by the bet service's cached bets. A paid spin first exchanges its bet for a token. Free
 * spins and re-spins pass only the request guid straight to the API.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Services
{
    /// <summary>
    /// The machine's routes over its API (as 424's service): the start takes the bets as well, the spin sends the
    /// bet's token.
    /// </summary>
    public class Slot367Service : ISlot367Service
    {
        private readonly ISlot367MaasApi _maasApi;
        private readonly IMaasBetService _betService;

        public Slot367Service(ISlot367MaasApi maasApi, IMaasBetService betService)
        {
            _maasApi = maasApi;
            _betService = betService;
        }

        public async Task<Slot367MaasStartGameResponse> StartGameAsync()
        {
            var startGame = await _maasApi.StartGameAsync().ConfigureAwait(false);
            // Overwrites whatever bets the API answer held, so the start route provider parses the
            // bet service's list instead.
            startGame.Bets = await _betService.GetBetsWithCacheAsync(true);
            return startGame;
        }

        public async Task<Slot367MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            // The token is fetched for each spin before the API call; if fetching it throws, no
            // spin request is sent.
            var token = await _betService.GetBetTokenAsync(spinBet);
            return await _maasApi.SpinAsync(token, requestGuid);
        }

        public Task<Slot367MaasSpinResponse> FreeSpinAsync(string requestGuid) => _maasApi.FreeSpinAsync(requestGuid);

        public Task<Slot367MaasSpinResponse> ReSpinAsync(string requestGuid) => _maasApi.ReSpinAsync(requestGuid);
    }
}
