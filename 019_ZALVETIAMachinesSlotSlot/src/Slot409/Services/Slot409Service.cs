/*
 * Wraps the game API for start, spin, free-spin and re-spin requests, adding bet handling around
 * start and spin.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Services
{
    public class Slot409Service : ISlot409Service
    {
        private readonly ISlot409MaasApi _maasApi;
        private readonly IMaasBetService _betService;

        public Slot409Service(ISlot409MaasApi maasApi, IMaasBetService betService)
        {
            _maasApi = maasApi;
            _betService = betService;
        }

        public async Task<Slot409MaasStartGameResponse> StartGameAsync()
        {
            // ConfigureAwait(false) lets the following lines resume off the calling context.
            Slot409MaasStartGameResponse startGame = await _maasApi.StartGameAsync().ConfigureAwait(false);
            // The bet list is fetched after the start response, with true passed to the cached
            // lookup, and it is stored on the response before returning.
            var bets = await _betService.GetBetsWithCacheAsync(true);
            startGame.Bets = bets;
            return startGame;
        }

        public async Task<Slot409MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            // A bet token is obtained for the stake first, and the spin request sends that token
            // rather than the raw amount.
            string betToken = await _betService.GetBetTokenAsync(spinBet);

            return await _maasApi.SpinAsync(betToken, requestGuid);
        }

        public Task<Slot409MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // Free spins and re-spins pass straight through with only the request id and no bet
            // token.
            return _maasApi.FreeSpinAsync(requestGuid);
        }

        public Task<Slot409MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            return _maasApi.ReSpinAsync(requestGuid);
        }
    }
}
