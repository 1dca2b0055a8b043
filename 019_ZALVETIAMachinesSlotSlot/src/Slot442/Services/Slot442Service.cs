/*
 * Forwards start, spin, free-spin and re-spin requests to the game's remote API and adds bet
 * handling around them. Starting a game also attaches the bet list from the bet service to the
 * response the API returned. A paid spin first turns the numeric bet into a bet token, while free
 * spins and re-spins pass only the request guid.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Services
{
    public class Slot442Service : ISlot442Service
    {
        private readonly ISlot442MaasApi _maasApi;
        private readonly IMaasBetService _betService;

        public Slot442Service(
            ISlot442MaasApi maasApi,
            IMaasBetService betService)
        {
            _maasApi = maasApi;
            _betService = betService;
        }

        public async Task<Slot442MaasStartGameResponse> StartGameAsync()
        {
            var startGame = await _maasApi
                .StartGameAsync()
                .ConfigureAwait(false);

            // The bets are fetched only after the start-game call has completed, and this await
            // has no ConfigureAwait(false), so it resumes on the captured context, unlike the call
            // above.
            var betsResponse = await _betService.GetBetsWithCacheAsync(true);

            // The API response object is changed in place and returned, so callers receive it with
            // the bet list included.
            startGame.Bets = betsResponse;
            
            return startGame;
        }

        public async Task<Slot442MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            // Only this path needs a token because it is the only call that takes a bet; the
            // request guid is passed through unchanged.
            var spinBetToken = await _betService.GetBetTokenAsync(spinBet);
            return await _maasApi.SpinAsync(spinBetToken, requestGuid);
        }

        public async Task<Slot442MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            return await _maasApi.FreeSpinAsync(requestGuid);
        }

        public async Task<Slot442MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            return await _maasApi.ReSpinAsync(requestGuid);
        }
    }
}
